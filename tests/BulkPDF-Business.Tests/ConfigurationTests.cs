using System.Security.Cryptography;
using BulkPDF_Business_Client_Shared.Workflows;

namespace BulkPDF_Business.Tests;

public class ConfigurationTests
{
    [Fact]
    public void EncryptedConfigurationLoadsOnlyWithItsPassword()
    {
        var folder = TestEnvironment.NewFolder();
        var filePath = Path.Combine(folder, "encrypted.BulkPDF");
        var session = new BulkPdfClientSession();
        session.CreateNewConfiguration();
        session.SetOutputFolder(Path.Combine(folder, "out"));
        session.SaveConfiguration(filePath, "secret");

        var loaded = new BulkPdfClientSession();
        loaded.LoadConfiguration(filePath, "secret");

        Assert.Equal(Path.Combine(folder, "out"), loaded.Configuration!.OutputPath);
        Assert.ThrowsAny<CryptographicException>(() => new BulkPdfClientSession().LoadConfiguration(filePath, "wrong"));
    }
}
