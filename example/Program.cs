/*
 * Picks a job by the first argument, reads its operands from the following arguments, prints one
 * result line and exits 0. An empty or unknown first argument prints the usage to standard error
 * and exits 1. The two credential checks dispose their CSpAudit before returning.
 */
using System;
using Microsoft.Win32;
using SPAuditCS;

// Runs one of the library's jobs from the command line and prints what the call returns.
public static class Program
{
    private const string Usage =
        "encrypt <text> | decrypt <text> | filename <url> | licence <domain> | lasterror <message>\n" +
        "check-user <user> <password> <adminUrl> | check-app <clientId> <secret> <domain> <adminUrl>";

    public static int Main(string[] args)
    {
        // With no arguments the switch gets the empty string, which falls to default instead of
        // indexing a missing args[0].
        switch (args.Length == 0 ? "" : args[0])
        {
            case "encrypt":
                Console.WriteLine(Common.EncryptString(args[1]));
                return 0;
            case "decrypt":
                Console.WriteLine(Common.DecryptString(args[1]));
                return 0;
            case "filename":
                Console.WriteLine(Common.AlterUrlToFileName(args[1]));
                return 0;
            case "licence":
                Console.WriteLine(Common.CheckLicense(args[1]));
                return 0;
            case "lasterror":
                Common.SetLastError(args[1]);
                // Reads back from the key path and value name the tests also check, so the output
                // shows what SetLastError stored; a missing key or value prints an empty line.
                Console.WriteLine(Registry.GetValue(Common.RegistryEditPath, Common.RegistryLastErrorValueName, null));
                return 0;
            case "check-user":
                using (var audit = new CSpAudit())
                {
                    Console.WriteLine(audit.IsvalidCredentialsMA(args[1], args[2], args[3]));
                }
                return 0;
            case "check-app":
                using (var audit = new CSpAudit())
                {
                    Console.WriteLine(audit.IsvalidCredentials(args[1], args[2], args[3], args[4]));
                }
                return 0;
            default:
                Console.Error.WriteLine(Usage);
                return 1;
        }
    }
}
