/*
 * Runs CSpAudit's user check against a local SharePointSite that accepts one password, and its app
 * check with an empty client id, which must give false.
 */
using System.Net;
using System.Net.Sockets;
using SPAuditCS;
using Xunit;

public class CSpAuditTests
{
    [Fact]
    public void IsvalidCredentialsMA_IsTrueOnlyForTheSitesAccount()
    {
        // Port 0 lets the system pick a free port, which is released so the site's listener can
        // claim it.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/sites/audit";
        port.Stop();
        using (new SharePointSite(url, "admin@contoso.com", "right", "Audit"))
        using (var audit = new CSpAudit())
        {
            Assert.True(audit.IsvalidCredentialsMA("admin@contoso.com", "right", url));
            Assert.False(audit.IsvalidCredentialsMA("admin@contoso.com", "wrong", url));
        }
    }

    [Fact]
    public void IsvalidCredentials_IsFalseWhenAdalRefusesTheClientId()
    {
        using (var audit = new CSpAudit())
        {
            Assert.False(audit.IsvalidCredentials("", "secret", "contoso.onmicrosoft.com", "https://contoso-admin.sharepoint.com"));
        }
    }
}
