/*
 * Checks whether supplied tenant credentials can both sign in and run an audit-log search through
 * Exchange Online remote PowerShell, and returns a plain bool. The app variant exchanges a client
 * id and key for an Azure AD token and sends it as a Bearer password. The user variant first
 * proves a user name and password against SharePoint Online with CSOM, then reuses them for
 * PowerShell. Both open a WSMan runspace, run Search-UnifiedAuditLog for one SharePoint file
 * record from today, and count success only if that command runs without throwing. The class keeps
 * no fields; Dispose and the finalizer only force a garbage collection.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace SPAuditCS
{
    public class CSpAudit : IDisposable
    {
        /// <summary>
        /// Runs on the finalizer thread and calls Dispose, which only forces a collection; the
        /// class holds no fields to release.
        /// </summary>
        ~CSpAudit()
        {
            
            Dispose();
            
               
        }



        /// <summary>
        /// Validates an app registration. The client id and key are exchanged for an Exchange
        /// Online token against the tenant authority built from domainname, and the token is then
        /// tried in a remote PowerShell session. domainname feeds both the authority and the
        /// credential user name. Returns true only when the audit search runs.
        /// </summary>
        public bool IsvalidCredentials(string clientid, string securekey, string domainname, string adminUrl)
        
        {
            bool returnValue = false;
            // Set only after the audit search succeeds, and checked by the final return, so any
            // earlier failure yields false.
            bool powershellConnected = false;
            try
            {
                // The |= adds TLS 1.2 to the process-wide protocol set without removing protocols
                // already enabled, so the HTTPS calls below can negotiate it.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                string ExchangeURL = "https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0";
                Task<Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationResult> result =
                    new Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationContext("https://login.windows.net/" + domainname).
                    AcquireTokenAsync("https://outlook.office365.com",
                    new Microsoft.IdentityModel.Clients.ActiveDirectory.ClientCredential(clientid, securekey));
                // AcquireTokenAsync returns a Task, so this check only guards the task object
                // itself; a failed sign-in shows up on the next line instead.
                if (result == null)
                    return false;
                // Result blocks until the token request finishes. A rejected id or key makes it
                // throw an AggregateException, which the outermost catch logs and turns into
                // false.
                string accessToken = result.Result.AccessToken;
                // The password handed to PowerShell is the literal text "Bearer " followed by the
                // token; the conversion flag added to the URL below has the endpoint read it as an
                // OAuth token.
                accessToken = "Bearer " + accessToken;
                // PSCredential takes a SecureString, so the bearer text is copied into one
                // character by character.
                System.Security.SecureString secString = new System.Security.SecureString();
                foreach (char c in accessToken)
                {
                    secString.AppendChar(c);
                }
                using (var clientContext = new Microsoft.SharePoint.Client.ClientContext(adminUrl))
                {
                    try
                    {
                        System.Management.Automation.PSCredential cred = new System.Management.Automation.PSCredential(clientid + "@" + domainname, secString);
                        string encodedExchangeOnlineURL = ExchangeURL + "&BasicAuthToOAuthConversion=true";
                        Uri exchangeUri = new Uri(encodedExchangeOnlineURL);
                        // The shell URI selects the Exchange configuration on the remote WinRM
                        // endpoint. Basic authentication carries the bearer credential, and
                        // certificate authority and name checks stay enabled.
                        System.Management.Automation.Runspaces.WSManConnectionInfo wsManConnectionInfo = new System.Management.Automation.Runspaces.WSManConnectionInfo(exchangeUri, "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                        wsManConnectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                        wsManConnectionInfo.SkipCACheck = false;
                        wsManConnectionInfo.SkipCNCheck = false;
                        // Allows the connection to be forwarded up to 40 times before the open
                        // fails.
                        wsManConnectionInfo.MaximumConnectionRedirectionCount = 40;

                        // CreateRunspace only builds the object; nothing is sent until Open, where
                        // bad credentials or an unreachable endpoint throw into the handler tagged
                        // "2.".
                        using (System.Management.Automation.Runspaces.Runspace runspace =
                                        System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(wsManConnectionInfo))
                        {
                            try
                            {

                                runspace.Open();

                                // Uses today's local date as month/day/year with invariant
                                // separators. The zeros and colons are literal, so the start value
                                // ends in 00:00:01 AM and the end value ends in 11:59:59 PM,
                                // giving a window that covers today only.
                                string sLatestStartTime = DateTime.Now.ToString("MM/dd/yyyy 00:00:01", CultureInfo.InvariantCulture) + " AM";
                                string sLatestEndTime = DateTime.Now.ToString("MM/dd/yyyy 11:59:59", CultureInfo.InvariantCulture) + " PM";

                                using (System.Management.Automation.Runspaces.Pipeline pipeLine =
                                runspace.CreatePipeline())
                                {
                                    // The pipeline has a single command, so Commands[0] is this
                                    // cmdlet and receives every parameter.
                                    pipeLine.Commands.Add("Search-UnifiedAuditLog");
                                    // One record is enough because the results are never read; the
                                    // search only proves the session may query SharePoint
                                    // file-operation audit records.
                                    pipeLine.Commands[0].Parameters.Add("ResultSize", 1);
                                    pipeLine.Commands[0].Parameters.Add("RecordType", "SharePointFileOperation");
                                    pipeLine.Commands[0].Parameters.Add("StartDate", sLatestStartTime);
                                    pipeLine.Commands[0].Parameters.Add("EndDate", sLatestEndTime);

                                    try
                                    {
                                        // Invoke's return value is discarded; reaching the next
                                        // line is the success signal, and a thrown error goes to
                                        // the handler tagged "1.".
                                        pipeLine.Invoke();
                                        powershellConnected = true;
                                        returnValue = true;
                                    }
                                    catch(Exception ex)
                                    {
                                        // Logging happens only if this folder already exists,
                                        // because it is never created here; otherwise the error is
                                        // dropped. Each entry holds a timestamp, a numbered tag
                                        // naming the handler, the message, the stack trace and a
                                        // separator line, and is appended to logs.dat.
                                        if (System.IO.Directory.Exists("c:\\AddMod365Log"))
                                        {
                                            string strMessage = "* " + DateTime.Now + " : 1. Error while trying to validate credentials : " + ex.Message + Environment.NewLine +
                                                                ex.StackTrace + Environment.NewLine + "**********" + Environment.NewLine;
                                            System.IO.File.AppendAllText("c:\\AddMod365Log\\logs.dat", strMessage);
                                        }
                                    }
                                    pipeLine.Dispose();
                                    // Ends the remote session here; the finally block and using
                                    // statement then dispose the runspace.
                                    runspace.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                if (System.IO.Directory.Exists("c:\\AddMod365Log"))
                                {
                                    string strMessage = "* " + DateTime.Now + " : 2. Error while trying to validate credentials : " + ex.Message + Environment.NewLine +
                                                        ex.StackTrace + Environment.NewLine + "**********" + Environment.NewLine;
                                    System.IO.File.AppendAllText("c:\\AddMod365Log\\logs.dat", strMessage);
                                }
                                
                            }
                            finally
                            {
                                runspace.Dispose();
                            }
                        }

                        cred = null;
                        wsManConnectionInfo = null;
                    }
                    catch (Exception ex)
                    {
                        if (System.IO.Directory.Exists("c:\\AddMod365Log"))
                        {
                            string strMessage = "* " + DateTime.Now + " : 3. Error while trying to validate credentials : " + ex.Message + Environment.NewLine +
                                                ex.StackTrace + Environment.NewLine + "**********" + Environment.NewLine;
                            System.IO.File.AppendAllText("c:\\AddMod365Log\\logs.dat", strMessage);
                        }
                        
                    }
                }

            }
            catch (Exception ex)
            {
                if (System.IO.Directory.Exists("c:\\AddMod365Log"))
                {
                    string strMessage = "* " + DateTime.Now + " : 3. Error while trying to validate credentials : " + ex.Message + Environment.NewLine +
                                        ex.StackTrace + Environment.NewLine + "**********" + Environment.NewLine;
                    System.IO.File.AppendAllText("c:\\AddMod365Log\\logs.dat", strMessage);
                }
               
            }
            // Forces a full collection on every path except the early return for a null task.
            GC.Collect();
            // Both flags are set together, so this returns true only when the audit search
            // succeeded.
            if (powershellConnected)
                return  returnValue;
            return false;
        
    }

        /// <summary>
        /// User-credential variant. The name and password must first load the root web's Title at
        /// adminUrl through CSOM, and only then are the same credentials tried against Exchange
        /// remote PowerShell. Returns true only when both steps succeed.
        /// </summary>
        public bool IsvalidCredentialsMA(string userName, string password, string adminUrl)
        {
            // Plain assignment replaces the process-wide protocol set with TLS 1.0, 1.1 and 1.2,
            // rather than adding to it, and affects every later HTTPS call in the process.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            bool isCredentialValid = false;
            bool powershellConnected = false;
            try
            {

                // A null password throws here, before any network call; the outer catch logs it
                // with tag "3." and the method returns false.
                System.Security.SecureString secString = new System.Security.SecureString();
                foreach (char c in password)
                {
                    secString.AppendChar(c);
                }
                using (var clientContext = new Microsoft.SharePoint.Client.ClientContext(adminUrl))
                {

                    try
                    {
                        // Signs in as the user. ExecuteQuery then sends the one request for the
                        // web title, so a wrong password or URL throws there and is logged with
                        // tag "4.".
                        clientContext.Credentials = new Microsoft.SharePoint.Client.SharePointOnlineCredentials(userName, secString);
                        clientContext.Load(clientContext.Web, web => web.Title);
                        clientContext.ExecuteQuery();
                        clientContext.Dispose();
                        isCredentialValid = true;
                    }
                    catch (Exception ex)
                    {
                        if (System.IO.Directory.Exists("c:\\AddMod365Log"))
                        {
                            string strMessage = "* " + DateTime.Now + " : 4. Error while trying to validate Tenant URL : " + ex.Message + Environment.NewLine +
                                                ex.StackTrace + Environment.NewLine + "**********" + Environment.NewLine;
                            System.IO.File.AppendAllText("c:\\AddMod365Log\\logs.dat", strMessage);
                        }
                        
                    }
                }
                // When SharePoint rejects the credentials, PowerShell is skipped,
                // powershellConnected stays false, and the method returns false.
                if (isCredentialValid)
                {
                    string ExchangeURL = "https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0";
                    // Reuses the same SecureString, and the user name goes in unchanged, with no
                    // domain appended.
                    System.Management.Automation.PSCredential cred = new System.Management.Automation.PSCredential(userName, secString);

                    // There is no OAuth conversion flag on this URL, so the password travels as an
                    // ordinary Basic-auth password.
                    Uri exchangeUri = new Uri(ExchangeURL);
                    System.Management.Automation.Runspaces.WSManConnectionInfo wsManConnectionInfo = new System.Management.Automation.Runspaces.WSManConnectionInfo(exchangeUri, "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                    wsManConnectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                    wsManConnectionInfo.SkipCACheck = false;
                    wsManConnectionInfo.SkipCNCheck = false;
                    wsManConnectionInfo.MaximumConnectionRedirectionCount = 40;

                    using (System.Management.Automation.Runspaces.Runspace runspace =
                                        System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(wsManConnectionInfo))
                    {
                        try
                        {
                            runspace.Open();

                           

                            // Same today-only window and one-record probe as the app variant.
                            string sLatestStartTime = DateTime.Now.ToString("MM/dd/yyyy 00:00:01", CultureInfo.InvariantCulture) + " AM";
                            string sLatestEndTime = DateTime.Now.ToString("MM/dd/yyyy 11:59:59", CultureInfo.InvariantCulture) + " PM";

                            using (System.Management.Automation.Runspaces.Pipeline pipeLine =
                            runspace.CreatePipeline())
                            {
                                pipeLine.Commands.Add("Search-UnifiedAuditLog");
                                pipeLine.Commands[0].Parameters.Add("ResultSize", 1);
                                pipeLine.Commands[0].Parameters.Add("RecordType", "SharePointFileOperation");
                                pipeLine.Commands[0].Parameters.Add("StartDate", sLatestStartTime);
                                pipeLine.Commands[0].Parameters.Add("EndDate", sLatestEndTime);

                                try
                                {
                                    // This is the only place powershellConnected becomes true.
                                    pipeLine.Invoke();
                                    powershellConnected = true;
                                }
                                catch (Exception ex)

                                {
                                    if (System.IO.Directory.Exists("c:\\AddMod365Log"))
                                    {
                                        string strMessage = "* " + DateTime.Now + " : 1. Error while trying to validate credentials : " + ex.Message + Environment.NewLine +
                                                            ex.StackTrace + Environment.NewLine + "**********" + Environment.NewLine;
                                        System.IO.File.AppendAllText("c:\\AddMod365Log\\logs.dat", strMessage);
                                    }
                                }
                                pipeLine.Dispose();
                                runspace.Close();
                            }
                        }
                        catch (Exception ex)
                        {

                            if (System.IO.Directory.Exists("c:\\AddMod365Log"))
                            {
                                string strMessage = "* " + DateTime.Now + " : 2. Error while trying to validate credentials : " + ex.Message + Environment.NewLine +
                                                    ex.StackTrace + Environment.NewLine + "**********" + Environment.NewLine;
                                System.IO.File.AppendAllText("c:\\AddMod365Log\\logs.dat", strMessage);
                            }
                        }
                        finally
                        {
                            runspace.Dispose();
                        }
                    }

                    cred = null;
                    wsManConnectionInfo = null;

                }
            }
            catch (Exception ex)
            {
                if (System.IO.Directory.Exists("c:\\AddMod365Log"))
                {
                    string strMessage = "* " + DateTime.Now + " : 3. Error while trying to validate credentials : " + ex.Message + Environment.NewLine +
                                        ex.StackTrace + Environment.NewLine + "**********" + Environment.NewLine;
                    System.IO.File.AppendAllText("c:\\AddMod365Log\\logs.dat", strMessage);
                }
            }
            GC.Collect();
            // powershellConnected can only be true after isCredentialValid was true, so true here
            // means both checks passed.
            if (powershellConnected)
                return isCredentialValid;
            return false;

        }

        /// <summary>
        /// Holds nothing to release and only forces a full garbage collection; the finalizer calls
        /// it as well.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
        }

    }
}
