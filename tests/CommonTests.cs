/*
 * Checks Common's string helpers and its registry writes and reads, with all registry access kept
 * in a temporary store of this test class's own.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SPAuditCS;
using Xunit;

public class CommonTests
{
    static CommonTests()
    {
        // Mono keeps HKEY_LOCAL_MACHINE in files under this folder; the tests take one of their own.
        var registry = Path.Combine(Path.GetTempPath(), "SPAuditCs.Tests.registry." + Guid.NewGuid());
        // A static constructor runs before any instance is made, so this is set before every test
        // method here touches Registry.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
    }

    [Fact]
    public void EncryptString_And_DecryptString_RoundTrip()
    {
        // 'a' ^ 9000 = 0x2349 and 'b' ^ 9000 = 0x234A: "49" + "4A", reversed.
        Assert.Equal("A494", Common.EncryptString("ab"));
        Assert.Equal("ab", Common.DecryptString("A494"));
    }

    [Fact]
    public void CheckLicense_IsFalseForADomainWhoseStatusIsFalse()
    {
        // Stores the string "false" under the domain's licence key, where CheckLicense is expected
        // to look for contoso.com.
        Registry.SetValue(Common.RegistryEditPath + @"\contoso.com\" + Common.RegistryLicenceKey, Common.RegistryLicenceStatusValueName, "false");
        Assert.False(Common.CheckLicense("contoso.com"));
    }

    [Fact]
    public void SetLastError_WritesTheMessageToTheRegistry()
    {
        Common.SetLastError("audit failed");
        Assert.Equal("audit failed", Registry.GetValue(Common.RegistryEditPath, Common.RegistryLastErrorValueName, null));
    }

    [Fact]
    public void AlterUrlToFileName_DropsTheSchemeAndSlashes()
    {
        Assert.Equal("contoso.sharepoint.comsiteshr", Common.AlterUrlToFileName("https://contoso.sharepoint.com/sites/hr"));
        Assert.Equal("contoso.sharepoint.comsiteshr", Common.AlterUrlToFileName("contoso.sharepoint.com/sites/hr"));
    }
}
