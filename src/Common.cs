/*
 * Shared constants and helpers for the audit code: registry key paths and value names, texts for
 * the site-selection rule, a hex-and-XOR string encoding pair, a license check that reads a
 * per-domain status from the registry, last-error reporting, and a conversion of site URLs into
 * file names. The registry path getters pick the Wow6432Node view on 64-bit Windows, so callers
 * using them address the same key that a 32-bit process sees. Key names with a leading backslash
 * are meant to be appended to another key path; value names carry none.
 */
using System;
using System.Linq;
using System.Text;

namespace SPAuditCS
{
    public static class Common
    {
        /// <summary>
        /// The three choices of which site collections to audit: only the selected ones, all except
        /// the selected ones, or all of them.
        /// </summary>
        public const string AuditSiteSelectedRule_SelectedOnly = "Selected Only";
        public const string AuditSiteSelectedRule_AllButExcludeSelected = "All but Exluding Selected";
        public const string AuditSiteSelectedRule_AllSites = "All Sites";
        
        /// <summary>
        /// The path starts with the hive name, which suits Registry.SetValue's full-path form;
        /// CheckLicense strips that prefix before opening the key under LocalMachine.
        /// </summary>
        public static string RegistryEditPath
        { 
            get {
                if (Environment.Is64BitOperatingSystem)
                {
                    return @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SysazoAuditor Suite\SysazoAuditor Suite\SpOnlineDomainsList";
                }
                else
                {
                    return @"HKEY_LOCAL_MACHINE\SOFTWARE\SysazoAuditor Suite\SysazoAuditor Suite\SpOnlineDomainsList";
                }
            }
        }

        public static string RegistryLASPath
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    return @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\SysazoAuditor Suite\SysazoAuditor Suite";
                }
                else
                {
                    return @"HKEY_LOCAL_MACHINE\SOFTWARE\SysazoAuditor Suite\SysazoAuditor Suite";
                }
            }
        }

        public static string RegistryLastErrorKey
        {
            get
            {
                return @"\LastErrorMsg";
            }
        }

        public static string RegistryLastErrorValueName
        {
            get
            {
                return @"LastErrorMsg";
            }
        }
        public static string GlobalAdminInfoKey
        
    { 
            get{
      return "Globaladmininfo";}
         }
        public static string RegistryLicenceKey
        {
            get
            {
                return @"LicInfo";
            }
        }
        public static string RegistryLicenceStatusValueName
        {
            get
            {
                return @"Status";
            }
        }
        public static string SiteCollectionsToAuditKey
        {
            get
            {
                return @"MailboxesToAudit";
            }
        }
        public static string ObjectsToAuditKey
        {
            get
            {
                return @"\ObjectstoAudit";
            }
        }
        public static string OperationsToAuditKey
        {
            get
            {
                return @"\OperationstoAudit";
            }
        }
        public static string AuditDatabaseServerInfoKey
        {
            get
            {
                return @"\Auditdatabaseinfo";
            }
        }
        public static string UserIdValueName
        {
            get
            {
                return "m_strUserID";
            }
        }

        public static string PasswordValueName
        {
            get
            {
                return "m_strPass";
            }
        }

        public static string AuditCollectRuleValueName
        {
            get
            {
                return "m_strMBCombo";
            }
        }

        public static string SiteCollectionsSelectedValueName
        {
            get
            {
                return "strMBSPList";
            }
        }

        public static string ListValuesValueName
        {
            get
            {
                return "strListValues";
            }
        }

        public static string AuditServerSQLServerNameValueName
        {
            get
            {
                return "strServerName";
            }
        }

        public static string AuditServerSQLServerLoginValueName
        {
            get
            {
                return "strLogin";
            }
        }

        public static string AuditServerSQLServerPasswordValueName
        {
            get
            {
                return "strPassword";
            }
        }

        public static string AuditServerSQLServerDBName
        {
            get
            {
                return "strDBName";
            }
        }

        /// <summary>
        /// Dates written to the registry use a four-digit year, then month, then day, separated by
        /// slashes.
        /// </summary>
        public static string DefaultDateFormatForRegistry
        {
            get
            {
                return "yyyy/MM/dd";
            }
        }
        /// <summary>
        /// Reverses the input, then repeatedly takes two hex digits, parses them, XORs the value
        /// with 9000 and keeps the low byte. That byte is converted from the default code page to
        /// UTF-16, and only the first byte of the result becomes the character. Example: "14"
        /// reverses to "41", which is 0x41; 0x41 ^ 0x2328 = 0x2369, whose low byte 0x69 gives 'i'.
        /// Empty input gives an empty string, odd length makes Substring throw, and non-hex digits
        /// make Convert throw.
        /// </summary>
        public static string DecryptString(string encryptedString)
        {
            string DecryptedString = "";
            string Src = "";
            foreach (char Char2 in encryptedString.Reverse().ToList())
            {
                Src += Char2;
            }
            while (Src.Length != 0)
            {
                String Repl1 = Src.Substring(0, 2); //Getting ASCII code
                Src = Src.Substring(2);
                Int64 HexToInt1 = Convert.ToInt64(Repl1, 16);
                int Int1 = Convert.ToInt32(HexToInt1);
                Int1 = Int1 ^ 9000;
                byte[] bh = { (byte)Int1 };
                byte[] bf = Encoding.Convert(Encoding.Default, Encoding.Unicode, bh);
                DecryptedString = DecryptedString + Convert.ToChar(bf[0]);
                
            }
            return DecryptedString;
        }

        /// <summary>
        /// Each character is XORed with 9000, formatted as upper-case hex, stripped of leading '2'
        /// and '3' characters, and concatenated; the whole text is then reversed. Example: 'i' is
        /// 0x69, 0x69 ^ 0x2328 = 0x2341, "2341" trims to "41", and reversal gives "14", which
        /// DecryptString turns back into 'i'.
        /// </summary>
        public static string EncryptString(string plainString)
        {

            string EncryptedString = "";
            string Plain = plainString;
            string Src = "";


            foreach (char Char1 in Plain)
            {
                long AscCode1 = Convert.ToInt64(Char1);
                AscCode1 = AscCode1 ^ 9000;
                char Char2 = (char)AscCode1;
                int Int1 = Convert.ToInt32(Char2);

                String Repl1 = Int1.ToString("X").TrimStart("23".ToCharArray()); //Storing ASCII code

                Src = Src + Repl1;

            }

            foreach (char Char2 in Src.Reverse().ToList())
            {
                EncryptedString += Char2;
            }
            var src = Encoding.Unicode.GetBytes(EncryptedString);
            Encoding.Convert(Encoding.Default, Encoding.Unicode, src);
            return EncryptedString;
        }

        /// <summary>
        /// Expands the system drive, so with C: this becomes C:\SharePointSiteAuditLogs\; the
        /// trailing backslash lets a file name be appended directly.
        /// </summary>
        public static String SharePointSiteAuditLogsPath
        {
            get
            {
                return Environment.ExpandEnvironmentVariables("%SystemDrive%" + @"\SharePointSiteAuditLogs\");
            }
        }

        /// <summary>
        /// Server-relative page path with a fixed report id and category, meant to be appended to a
        /// site URL.
        /// </summary>
        public static String SiteAuditPageUrl
        {
            get
            {
                return "/_layouts/15/CustomizeReport.aspx?ReportId=f43c916f-4450-4737-b889-8078c9826841&Category=Auditing";
            }
        }
        /// <summary>
        /// Registry.SetValue creates the key if it is missing. Any failure, such as lacking rights
        /// under HKLM, is swallowed, so reporting an error never throws.
        /// </summary>
        public static void SetLastError(string errorMessage)
        {
            try {

                Microsoft.Win32.Registry.SetValue(RegistryEditPath, RegistryLastErrorValueName, errorMessage);
            }
            catch { }
        }

        /// <summary>
        /// Reads the Status value under the domain's LicInfo key and returns true only when its
        /// text equals "true", ignoring case. A missing key or value makes the chain hit null and
        /// throw NullReferenceException, which is not caught here, so callers see an exception
        /// rather than false. Opening with full-control rights can also throw without
        /// administrative access.
        /// </summary>
        public static bool CheckLicense(string domainName )
        {
            bool returnValue=false;
            string KeyRootPath = RegistryEditPath;
            // Drops everything up to the first backslash, removing the hive name and leaving the
            // path under LocalMachine.
            string path = KeyRootPath.Substring(KeyRootPath.IndexOf(@"\") + 1);
            using (Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
            {

                    using (Microsoft.Win32.RegistryKey domain = root.OpenSubKey(domainName).OpenSubKey(RegistryLicenceKey))
                    {
                        String domainLicence = domain.GetValue(RegistryLicenceStatusValueName).ToString();
                  
                        
                        if (domainLicence.Equals("true",StringComparison.OrdinalIgnoreCase ))
                        {
                            returnValue = true;
                        }

                        domain.Close();
                        domain.Dispose();
                    }
                    root.Close();
                    root.Dispose();
                
            }
            return returnValue;
        }

        public static string AlterUrlToFileName(string urlString)
        {
            String auditLogFileName = urlString;
            if (urlString.ToLower().Contains("://")) 
            {
                auditLogFileName = urlString.Substring(urlString.IndexOf("://")+3);
            }
           auditLogFileName=auditLogFileName.Replace("/", "");
            return auditLogFileName;
        }
    }
}
