/*
 * Checks client services that keep state outside a session: settings and language in the INI file,
 * autosave and close flags, reports and the support zip built from the log, help content, and
 * in-app notifications. Tests that change shared INI values restore them in finally, so later
 * tests see the defaults again.
 */
using System.IO.Compression;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.Classes;
using BulkPDF_Business_Core.License;

namespace BulkPDF_Business.Tests;

public class ServiceTests
{
    [Fact]
    public void LandingSettingsAndLanguageSelectionPersistInTheIniFile()
    {
        var landing = new DefaultLandingClientService();
        var previousLanguage = IniConfiguration.Instance.Language;
        try
        {
            landing.AutomaticallyJumpToTheLastPossiblePageAtStartup = true;
            landing.OverwriteExistingFilesWithoutAsking = true;
            landing.SoftwareVersionChannel = "Beta";
            // A formatted language option is stored as its code, de, and the empty selection that
            // follows must leave it unchanged.
            landing.ApplyLanguageSelection(UiLanguageCatalog.FormatLanguageOption("de"));
            landing.ApplyLanguageSelection("");

            var ini = File.ReadAllText(IniConfiguration.FilePath);
            Assert.Contains("AutomaticallyJumpToTheLastPossiblePageAtStartup=True", ini);
            Assert.Contains("OverwriteExistingFilesWithoutAsking=True", ini);
            Assert.Contains("SoftwareVersionChannel=Beta", ini);
            Assert.Contains("Language=de", ini);
            Assert.Equal(UiLanguageCatalog.FormatLanguageOption("de"), landing.CurrentLanguageSelection);
        }
        finally
        {
            landing.AutomaticallyJumpToTheLastPossiblePageAtStartup = false;
            landing.OverwriteExistingFilesWithoutAsking = false;
            landing.SoftwareVersionChannel = "";
            IniConfiguration.Instance.Language = previousLanguage;
        }
    }

    [Fact]
    public void LifecycleKeepsFlagsLoadsTheAutosaveAndMarksTheClose()
    {
        var lifecycle = new DefaultClientLifecycleService();
        var autosavePath = Path.Combine(StaticHelperCore.WorkingDirectoryPath, "Autosave.BulkPDF");
        var outputPath = TestEnvironment.NewFolder();
        // A stale autosave file is written first, so loading throws until maintenance has replaced
        // it.
        File.WriteAllText(autosavePath, "stale");
        var edited = new BulkPdfClientSession();
        edited.CreateNewConfiguration();
        edited.SetOutputFolder(outputPath);

        lifecycle.StartAutosaveMaintenance(edited);
        var session = new BulkPdfClientSession();
        // Maintenance saves the edited session in the background, so the load is retried for up to
        // ten seconds.
        Assert.True(SpinWait.SpinUntil(() => Record.Exception(() => lifecycle.LoadAutosaveConfiguration(session)) == null, TimeSpan.FromSeconds(10)));
        Assert.Equal(outputPath, session.Configuration!.OutputPath);
        // Autosaving must neither clear the unsaved flag nor give the session a file path.
        Assert.True(edited.HasUnsavedChanges);
        Assert.Null(edited.ConfigurationFilePath);

        lifecycle.MarkFirstUseCompleted();
        // The flag is reset first, so the assertion below is satisfied only by
        // CloseApplicationNormally setting it again.
        IniConfiguration.Instance.HasBeenClosedNormally = false;
        lifecycle.CloseApplicationNormally();
        lifecycle.LogoutLicense();
        Assert.True(lifecycle.IsFirstUseCompleted);
        Assert.True(lifecycle.HasBeenClosedNormally);
        // Logout runs after the close, yet the last log line must still be the close entry.
        Assert.EndsWith("CLOSEAPPLICATION</entry>", File.ReadAllLines(Logging.LogFilePath)[^1]);
    }

    [Fact]
    public async Task ExceptionReportAndSupportZipHoldTheLog()
    {
        Logging.Info("marker before the fault");
        // The report text starts with the given message and includes log lines written before it.
        var report = new DefaultExceptionReportService().CreateReport("the fault");

        Assert.StartsWith("the fault", report.ExceptionText);
        Assert.Contains("marker before the fault", report.ExceptionText);
        Assert.Equal(LicenseManager.Instance.SupportCode, report.SupportCode);
        // The support code appears URL-escaped in the mail target.
        Assert.Contains(Uri.EscapeDataString(report.SupportCode), report.MailTarget);

        // The path has no extension and its support folder does not exist yet; the zip is expected
        // at package.zip.
        var zipPath = Path.Combine(TestEnvironment.NewFolder(), "support", "package");
        await new DefaultSupportPackageService().CreateSupportZipAsync(zipPath);
        using var archive = ZipFile.OpenRead(zipPath + ".zip");
        using var reader = new StreamReader(archive.GetEntry("BulkPDF.log.xml")!.Open());
        Assert.Contains("marker before the fault", reader.ReadToEnd());
    }

    [Fact]
    public void HelpContentBuildsMailTargetsAndReadsTheShippedFiles()
    {
        var help = new DefaultHelpContentService();

        // The subject carries the support code in square brackets, percent-encoded.
        Assert.Equal("mailto:support@vendor-site.example?subject=BulkPDF%20Business%20Support%20%5BDEMO-1%5D", help.CreateSupportMailTarget("DEMO-1"));
        Assert.Contains(Logging.LogFilePath, help.CreateSupportFallbackMessage("DEMO-1"));
        Assert.Equal("BulkPDFBusiness_en.pdf", Path.GetFileName(help.GetDocumentationFilePath()));
        Assert.True(File.Exists(help.GetDocumentationFilePath()));
        Assert.StartsWith("Legal notice", help.LoadLegalNoticeText().Trim());
    }

    [Fact]
    public async Task NotificationsShowCapAndDismiss()
    {
        // At most two notifications are kept, and each is dismissed after one second.
        var notifications = new DefaultClientNotificationService(2, TimeSpan.FromSeconds(1));
        notifications.ShowInformation("first");
        notifications.ShowError("second");
        // A blank message is not shown. With the cap of two, the oldest one, first, is dropped,
        // and the newest comes first.
        notifications.ShowInformation(" ");
        notifications.ShowError("third");

        Assert.Equal(["third", "second"], notifications.Notifications.Select(x => x.Message));
        notifications.Dismiss(notifications.Notifications[0]);
        Assert.Equal("second", Assert.Single(notifications.Notifications).Message);
        // Waiting 2.5 seconds, well past the one-second lifetime, lets the remaining notification
        // expire.
        await Task.Delay(2500);
        Assert.Empty(notifications.Notifications);
    }
}
