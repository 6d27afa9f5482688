/*
 * Contracts through which shared client workflows reach host-specific dialogs, file pickers,
 * notifications, previews, licensing, support packages and text resources, plus the result enums
 * those calls return. Several contracts fit together. IMessageDialogService is the base on which
 * the message-box fallback dialog services are built. ITroubleshootingService returns rows in the
 * shape that ITroubleshootingDialogService displays. FileLoadRecoverySourceKind links the file
 * load recovery service to the replacement file picker. Methods that wait on a user choice are
 * asynchronous, and the Pick methods return a nullable path.
 */
using System.Collections.ObjectModel;
using System.Globalization;

namespace BulkPDF_Business_Client_Shared.Services;

public interface IAdvertisementDialogService
{
    Task<AdvertisementDialogResult> ShowDemoLimitAsync(string message);
}

public interface IClientLifecycleService
{
    bool AutosaveConfigurationExists { get; }

    bool HasBeenClosedNormally { get; }

    bool IsFirstUseCompleted { get; }

    void CloseApplicationNormally();

    void LoadAutosaveConfiguration(BulkPDF_Business_Client_Shared.Workflows.BulkPdfClientSession session);

    void LogoutLicense();

    void MarkFirstUseCompleted();

    void ScheduleAbnormalCloseMarker();

    void StartAutosaveMaintenance(BulkPDF_Business_Client_Shared.Workflows.BulkPdfClientSession session);
}

public interface IClientNotificationService
{
    /// <summary>
    /// An ObservableCollection raises change events on add, remove and clear, so a bound view can
    /// follow notifications as they are shown or dismissed.
    /// </summary>
    ObservableCollection<ClientNotification> Notifications { get; }

    void ShowInformation(string message);

    void ShowError(string message);

    void Dismiss(ClientNotification notification);

    void Clear();
}

public interface IConfigurationInputFileDialogService
{
    Task<string?> PickInputFileAsync(BulkPDF_Business_Core.Configuration.Recovery.ConfigurationFileReference reference);
}

public interface IExceptionDialogService
{
    Task<ExceptionDialogResult> ShowExceptionAsync(ExceptionReport report);
}

public interface IExceptionReportService
{
    ExceptionReport CreateReport(string exceptionMessage);
}

public interface IFileDialogService
{
    Task<string?> PickConfigurationFileAsync();

    Task<string?> PickDataSourceFileAsync();

    Task<string?> PickPdfFileAsync();

    /// <summary>
    /// The source kind, as returned by IFileLoadRecoveryService.GetSourceKind, says whether a PDF
    /// or a data source file is being replaced; the missing path may be null.
    /// </summary>
    Task<string?> PickReplacementFileAsync(FileLoadRecoverySourceKind sourceKind, string? missingFilePath);

    Task<string?> PickSaveConfigurationFileAsync(string? currentFilePath);

    Task<string?> PickOutputFolderAsync(string? currentOutputFolderPath);

    Task<string?> PickSupportZipFileAsync(string? suggestedFileName);
}

public interface IFileLoadRecoveryService
{
    string CreateExceptionText(BulkPDF_Business_Core.CustomExceptions.FileCouldNotBeLoadedException exception);

    /// <summary>
    /// The result is nullable, so an exception need not yield a missing-file prompt.
    /// </summary>
    string? CreateMissingFilePrompt(BulkPDF_Business_Core.CustomExceptions.FileCouldNotBeLoadedException exception);

    FileLoadRecoverySourceKind GetSourceKind(BulkPDF_Business_Core.CustomExceptions.FileCouldNotBeLoadedException exception);

    /// <summary>
    /// Takes the configuration file path plus the broken and replacement paths of one referenced
    /// file.
    /// </summary>
    void ReplaceBrokenPathInConfiguration(string configFilePath, string brokenFilePath, string replacementFilePath);
}

public interface IFileRecoveryDialogService
{
    Task<bool> ShowAsync(BulkPDF_Business_Client_Shared.Workflows.FileRecoveryViewModel viewModel);
}

public interface IHelpContentService
{
    string WebsiteUrl { get; }

    string FeedbackUrl { get; }

    string CreateSupportFallbackMessage(string supportCode);

    string CreateSupportMailTarget(string supportCode);

    string GetDocumentationFilePath();

    string GetVideoQuickGuideUrl();

    string LoadLegalNoticeText();
}

public interface ILandingClientService
{
    bool AutomaticallyJumpToTheLastPossiblePageAtStartup { get; set; }

    IReadOnlyList<string> LanguageOptions { get; }

    string? CurrentLanguageSelection { get; }
    bool OpenOutputDirectoryAfterProcessEnd { get; set; }

    bool OverwriteExistingFilesWithoutAsking { get; set; }

    string InstalledVersion { get; }

    IReadOnlyList<string> VersionChannels { get; }

    string SoftwareVersionChannel { get; set; }

    void ApplyLanguageSelection(string? selectedLanguage);

    Task<string?> DownloadAvailableVersionAsync(string versionChannel);

    LandingLicenseInfo GetLicenseInfo();

    string GetUpdateTarget(string versionChannel);
}

public interface ILicenseActivationDialogService
{
    Task<LicenseActivationDialogResult> ShowLicenseActivationAsync();
}

public interface ILicenseActivationService
{
    LicenseActivationResult ActivateLicense(BulkPDF_Business_Core.License.LicenseKey licenseKey);

    LicenseVerificationResult VerifyLicenseKey(string licenseCode);
}

public interface IMessageDialogService
{
    Task ShowInfoAsync(string title, string message);

    Task ShowErrorAsync(string title, string message);

    /// <summary>
    /// The only message call that returns a choice, as one of the three MessageDialogResult values.
    /// </summary>
    Task<MessageDialogResult> ShowYesNoCancelAsync(string title, string message);
}

public interface IPasswordPromptService
{
    Task<string> RequestPasswordAsync(string title, string message);
}

public interface IPdfFieldEditorDialogService
{
    Task<bool> EditNormalFieldAsync(BulkPDF_Business_Client_Shared.Workflows.NormalFieldMappingRow row, IReadOnlyList<string> dataSourceHeaders, bool isPdfXfa);

    Task<bool> EditSpecialFieldAsync(BulkPDF_Business_Client_Shared.Workflows.SpecialFieldMappingRow row, IReadOnlyList<string> dataSourceHeaders, bool isPdfXfa);
}

public interface IPdfFieldEditorSupportService
{
    bool SupportsWindowsFonts { get; }

    IReadOnlyList<BulkPDF_Business_Core.DocumentClasses.CustomFont> GetFontsFromFile(string filePath);

    IReadOnlyList<BulkPDF_Business_Core.DocumentClasses.CustomFont> GetIncludedFonts(string? compatibleText);

    IReadOnlyList<BulkPDF_Business_Core.DocumentClasses.CustomFont> GetWindowsFonts(string? compatibleText);

    Task<string?> PickAttachmentFileAsync();

    Task<string?> PickCustomFontFileAsync();

    Task<string?> PickImageFileAsync();

    Task<string?> PickSignatureFileAsync();
}

public interface IPdfPreviewService
{
    /// <summary>
    /// Each preview call takes an optional cancellation token that defaults to none.
    /// </summary>
    Task<string?> CreateBasePreviewCopyAsync(BulkPDF_Business_Core.Configuration.Configuration20211011 configuration, string? configurationFilePath, CancellationToken cancellationToken = default);

    Task<string?> CreateHighlightedPreviewAsync(BulkPDF_Business_Core.Configuration.Configuration20211011 configuration, string? configurationFilePath, string fieldName, bool isXfa, CancellationToken cancellationToken = default);

    Task<string?> GeneratePreviewAsync(BulkPDF_Business_Core.Configuration.Configuration20211011 configuration, int previewDataRowId, CancellationToken cancellationToken = default);

    IReadOnlyList<string> GetHighlightFields(BulkPDF_Business_Core.Configuration.Configuration20211011 configuration);

    int GetNumberOfUseableRows(BulkPDF_Business_Core.Configuration.Configuration20211011 configuration);

    bool TryOpenPreviewInDefaultViewer(string previewAddress);
}

public interface IShortcutService
{
    /// <summary>
    /// Lets a host report that shortcut creation is unavailable.
    /// </summary>
    bool IsSupported { get; }

    Task<string?> PickShortcutFilePathAsync(string? suggestedFileName);

    void CreateShortcut(string shortcutFilePath, string configurationFilePath);
}

public interface ISqlConnectionTester
{
    bool CanConnect(string? connectionString);
}

public interface ISqlServerConnectionDialogService
{
    Task<string?> BuildConnectionStringAsync(string? initialConnectionString = null);
}

public interface ISupportDialogService
{
    /// <summary>
    /// The send and save actions are passed in as callbacks, so the dialog can trigger them without
    /// a reference to the services that perform them.
    /// </summary>
    Task ShowSupportAsync(SupportDialogContent content, Func<Task> sendWithoutLogAsync, Func<Task> saveSupportZipAsync);
}

public interface ISupportPackageService
{
    string NormalizeSupportZipOutputPath(string? selectedPath);

    Task CreateSupportZipAsync(string outputPath, CancellationToken cancellationToken = default);
}

public interface ITextResourceService
{
    /// <summary>
    /// A null culture leaves the choice of culture to the implementation.
    /// </summary>
    string GetString(string key, CultureInfo? culture = null);
}

public interface ITroubleshootingDialogService
{
    Task ShowTroubleshootingAsync(IReadOnlyList<TroubleshootingErrorRow> errors);
}

public interface ITroubleshootingService
{
    IReadOnlyList<TroubleshootingErrorRow> GetErrorRows(BulkPDF_Business_Core.Configuration.Configuration20211011 configuration);
}

public enum AdvertisementDialogResult
{
    Close,
    OrderNow
}

public enum ClientNotificationSeverity
{
    Information,
    Error
}

public enum ExceptionDialogResult
{
    /// <summary>
    /// DoNotSend is the fixed result of the message-box fallback exception dialog.
    /// </summary>
    DoNotSend,
    SendErrorReport,
    SaveSupportZip
}

public enum FileLoadRecoverySourceKind
{
    Unknown,
    Pdf,
    DataSource
}

public enum LicenseActivationDialogResult
{
    /// <summary>
    /// Canceled is what the message-box fallback activation dialog returns.
    /// </summary>
    Canceled,
    Activated
}

public enum LicenseVerificationOutcome
{
    NoChange,
    InvalidStructure,
    ServerUnavailable,
    UnknownLicenseKey,
    VerifiedActive,
    VerifiedExpired
}

public enum MessageDialogResult
{
    Yes,
    No,
    Cancel
}
