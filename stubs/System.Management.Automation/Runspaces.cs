// Stand-in for Windows PowerShell remoting (System.Management.Automation), which does not run
// under Mono. It holds only the members SPAuditCS calls and reaches no server: a runspace opens,
// and a pipeline's Invoke succeeds with an empty result.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security;

namespace System.Management.Automation
{
    public class PSCredential
    {
        /// <summary>
        /// Drops both arguments, unlike PowerShell's PSCredential, which keeps them as UserName and
        /// Password.
        /// </summary>
        public PSCredential(string userName, SecureString password)
        {
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public enum AuthenticationMechanism
    {
        Basic
    }

    public class WSManConnectionInfo
    {
        /// <summary>
        /// Ignores its arguments, whereas the real class keeps the URI, shell URI and credential to
        /// connect with.
        /// </summary>
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
        }

        public AuthenticationMechanism AuthenticationMechanism { get; set; }
        public bool SkipCACheck { get; set; }
        public bool SkipCNCheck { get; set; }
        public int MaximumConnectionRedirectionCount { get; set; }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo)
        {
            return new Runspace();
        }
    }

    public class Runspace : IDisposable
    {
        public void Open()
        {
        }

        public void Close()
        {
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline();
        }

        public void Dispose()
        {
        }
    }

    public class Command
    {
        public Command(string commandText)
        {
        }

        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
    }

    public class CommandCollection : List<Command>
    {
        public void Add(string command)
        {
            Add(new Command(command));
        }
    }

    public class Pipeline : IDisposable
    {
        public CommandCollection Commands { get; } = new CommandCollection();

        public Collection<object> Invoke()
        {
            return new Collection<object>();
        }

        public void Dispose()
        {
        }
    }
}
