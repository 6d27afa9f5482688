/*
 * Checks license state, key verification and the update lookup against a local HTTP server.
 * StandIn points IniConfiguration.ServerUrl at a free loopback port, starts a VendorServer there
 * that serves a folder when one is given, and restores the previous URL on dispose. A confirmation
 * file in the working directory decides demo mode, so the test that writes one deletes it again.
 */
using System.Net;
using System.Net.Sockets;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.Classes;
using BulkPDF_Business_Core.CustomExceptions;
using BulkPDF_Business_Core.License;
using BulkPDF_Business_Core.PlatformSpecific.PlatformServices;
using BulkPDF_Business_Core.Properties;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Stubs.VendorServer;

namespace BulkPDF_Business.Tests;

public class LicenseTests
{
    /// <summary>
    /// Five groups of five characters, which passes the structure check, unlike the two-group code
    /// used first.
    /// </summary>
    private const string WellFormedKey = "ABCDE-12345-FGHIJ-67890-KLMNO";

    private static string ConfirmationFilePath => Path.Combine(StaticHelperCore.WorkingDirectoryPath, "LicenseConfirmation.json");

    [Fact]
    public void WithoutConfirmationFileTheLandingReportsDemoModeAndTheSupportCode()
    {
        var info = new DefaultLandingClientService().GetLicenseInfo();

        Assert.True(info.IsDemo);
        Assert.False(info.HasLicenseConfirmation);
        Assert.StartsWith("DEMO-", info.SupportCode);
        Assert.Equal(LicenseManager.Instance.SupportCode, info.SupportCode);
    }

    [Fact]
    public void VerifyKeyReportsWrongStructureUnreachableServerAndUnknownKey()
    {
        var viewModel = new LicenseActivationViewModel(new DefaultLicenseActivationService()) { LicenseCode = "ABCDE-12345" };
        viewModel.VerifyKey();
        Assert.Equal(Resources.LicenseKeyStructureIsWrong, viewModel.StatusMessage);

        viewModel.LicenseCode = WellFormedKey;
        // With no root, nothing listens on the chosen port, so the connection fails.
        using (new StandIn(null))
            viewModel.VerifyKey();
        Assert.Equal(Resources.CouldNotConnectToTheServerEitherTheServer, viewModel.StatusMessage);

        // An empty folder as the server root knows no keys, so verification reports the key as
        // unknown and activation throws.
        using (new StandIn(TestEnvironment.NewFolder()))
        {
            viewModel.VerifyKey();
            Assert.Throws<LicenseKeyIsUnkownException>(() => new DefaultLicenseActivationService().ActivateLicense(new LicenseKey(WellFormedKey)));
        }

        Assert.Equal(Resources.LicenseKeyIsUnkown, viewModel.StatusMessage);
        Assert.False(viewModel.CanActivateLicense);
        // A failed verification must not leave a confirmation file behind.
        Assert.False(File.Exists(ConfirmationFilePath));
    }

    [Fact]
    public void AConfirmationFileTheVendorDidNotSignLeavesDemoMode()
    {
        var deviceId = PlatformHelper.Current.GetDeviceId();
        try
        {
            // Each confirmation below is written unsigned. Expiry and a device mismatch get their
            // own messages, and a current file for this device still leaves demo mode on.
            WriteConfirmation(DateTime.Now.AddDays(-1), deviceId);
            Assert.Equal(Resources.TheLicenseKeyHasAlreadyExpired, new DefaultLandingClientService().GetLicenseInfo().Message);

            WriteConfirmation(DateTime.Now.AddYears(1), "another device");
            Assert.Equal(Resources.TheDeviceIDInTheLicenseConfirmationFileDoesNotMatchTheCurrentDeviceID, new DefaultLandingClientService().GetLicenseInfo().Message);

            WriteConfirmation(DateTime.Now.AddYears(1), deviceId);
            Assert.True(new DefaultLandingClientService().GetLicenseInfo().IsDemo);
            Assert.True(LicenseManager.Instance.IsDemo);
        }
        finally
        {
            // Deleting in finally keeps the other tests in demo mode.
            File.Delete(ConfirmationFilePath);
        }
    }

    [Fact]
    public async Task WithoutConfirmationFileEachPageOfAFilledPdfCarriesTheDemoMark()
    {
        var folder = TestEnvironment.NewFolder();
        var session = TestForms.CreateSession(folder, FillTests.Rows[0]);
        // A second page is added so the mark can be checked on more than one page; the form is
        // saved back to its own path.
        using (var form = PdfReader.Open(session.Configuration!.PDFSource!.SourceFilePath, PdfDocumentOpenMode.Modify))
        {
            form.AddPage();
            form.Save(form.FullPath);
        }

        Assert.True(new DefaultLandingClientService().GetLicenseInfo().IsDemo);
        await session.FillAsync();

        var path = Path.Combine(folder, "out", "BulkPDF_1.pdf");
        Assert.Equal("Ann", TestForms.ReadValues(path)["Name"]);
        var font = new XFont("Segoe WP", 24, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
        // Builds the text operator as it would appear in page content: the glyph index of each
        // character as four hex digits inside angle brackets, followed by Tj. The mark is expected
        // to be drawn with this font and Unicode encoding.
        var mark = "<" + string.Concat("BulkPDF Business Demo".Select(x => GlyphHelper.GlyphIndexFromCodePoint(x, font).ToString("X4"))) + "> Tj";
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        Assert.Equal(2, document.PageCount);
        // CreateSingleContent joins each page's content streams, so one search covers the whole
        // page.
        Assert.All<PdfPage>(document.Pages, page => Assert.Contains(mark, page.Contents.CreateSingleContent().Stream.ToString()));
    }

    [Fact]
    public async Task UpdateCheckReadsTheChannelVersionFromTheServer()
    {
        var root = TestEnvironment.NewFolder();
        Directory.CreateDirectory(Path.Combine(root, "Beta"));
        // The server root holds Beta/Version.txt, and the trailing newline must not reach the
        // reported version.
        File.WriteAllText(Path.Combine(root, "Beta", "Version.txt"), "9.8.7\n");
        var landing = new DefaultLandingClientService();

        using var standIn = new StandIn(root);

        Assert.Equal("9.8.7", await landing.DownloadAvailableVersionAsync("Beta"));
        // The update target is the server URL followed by download/<channel>/ and the update file
        // name.
        Assert.Equal(standIn.Url + "download/Beta/" + VersionHelper.GetCrossPlatformUpdateFileName(), landing.GetUpdateTarget("Beta"));
    }

    private static void WriteConfirmation(DateTime expireDate, string deviceId)
        => File.WriteAllText(ConfirmationFilePath, JsonConvert.SerializeObject(new LicenseConfirmation { LicenseKey = WellFormedKey, ExpireDate = expireDate, DeviceId = deviceId }));

    private sealed class StandIn : IDisposable
    {
        private readonly string previousUrl = IniConfiguration.Instance.ServerUrl;
        private readonly VendorServer? server;

        public StandIn(string? root)
        {
            // Port 0 lets the OS choose a free port. The listener is stopped at once and only the
            // number is kept, so the port is free for VendorServer, or closed when no root is
            // given.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            server = root == null ? null : VendorServer.Start(Url, root);
            IniConfiguration.Instance.ServerUrl = Url;
        }

        public string Url { get; }

        public void Dispose()
        {
            server?.Dispose();
            IniConfiguration.Instance.ServerUrl = previousUrl;
        }
    }
}
