namespace BulkPDF_Business_Client_Shared.Services;

// This class shows exception DialogService with IMessageDialogService.
public sealed class MessageExceptionDialogService : IExceptionDialogService
{
    private readonly IMessageDialogService messageDialogService;

    // This constructor stores the message dialog service.
    public MessageExceptionDialogService(IMessageDialogService messageDialogService)
    {
        this.messageDialogService = messageDialogService;
    }

    // This method shows ExceptionAsync.
    public async Task<ExceptionDialogResult> ShowExceptionAsync(ExceptionReport report)
    {
        await messageDialogService.ShowErrorAsync("BulkPDF Business", $"{report.ExceptionText}{Environment.NewLine}{Environment.NewLine}Support code: {report.SupportCode}");
        return ExceptionDialogResult.DoNotSend;
    }
}

// This class shows license activation DialogService with IMessageDialogService.
public sealed class MessageLicenseActivationDialogService : ILicenseActivationDialogService
{
    private readonly IMessageDialogService messageDialogService;

    // This constructor stores the message dialog service.
    public MessageLicenseActivationDialogService(IMessageDialogService messageDialogService)
    {
        this.messageDialogService = messageDialogService;
    }

    // This method shows LicenseActivationAsync.
    public async Task<LicenseActivationDialogResult> ShowLicenseActivationAsync()
    {
        await messageDialogService.ShowInfoAsync("License activation", "No license activation dialog is registered for this host.");
        return LicenseActivationDialogResult.Canceled;
    }
}

// This class shows SQL Server connection DialogService with IMessageDialogService.
public sealed class MessageSqlServerConnectionDialogService : ISqlServerConnectionDialogService
{
    private readonly IMessageDialogService messageDialogService;

    // This constructor stores the message dialog service.
    public MessageSqlServerConnectionDialogService(IMessageDialogService messageDialogService)
    {
        this.messageDialogService = messageDialogService;
    }

    // This method shows ConnectionStringAsync.
    public async Task<string> BuildConnectionStringAsync(string? initialConnectionString = null)
    {
        await messageDialogService.ShowInfoAsync("SQL Server connection", "No SQL Server connection dialog is registered for this host.");
        return string.Empty;
    }
}

// This class shows troubleshooting DialogService with IMessageDialogService and text resources.
public sealed class MessageTroubleshootingDialogService : ITroubleshootingDialogService
{
    private readonly IMessageDialogService messageDialogService;
    private readonly ITextResourceService textResourceService;

    // This constructor stores services this class needs.
    public MessageTroubleshootingDialogService(IMessageDialogService messageDialogService, ITextResourceService? textResourceService = null)
    {
        this.messageDialogService = messageDialogService;
        this.textResourceService = textResourceService ?? new DefaultTextResourceService();
    }

    // This method shows TroubleshootingAsync.
    public Task ShowTroubleshootingAsync(IReadOnlyList<TroubleshootingErrorRow> errors)
    {
        var message = errors is null || errors.Count == 0
            ? textResourceService.GetString("NoStandardErrorsFound")
            : string.Join(
                Environment.NewLine,
                errors.Take(20).Select(error => $"Row {error.RowID}: {error.Field} ({error.FieldType}) - {error.Message}"));
        return messageDialogService.ShowInfoAsync(textResourceService.GetString("Troubleshooting"), message);
    }
}
