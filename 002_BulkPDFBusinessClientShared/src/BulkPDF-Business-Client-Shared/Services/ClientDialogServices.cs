/*
 * Fallback dialog services that implement the exception, license activation, SQL Server connection
 * and troubleshooting dialog contracts by showing plain message boxes through an injected
 * IMessageDialogService. Each awaits its message before returning a fixed neutral result: no
 * report sent, activation canceled, or an empty connection string. The troubleshooting service
 * instead builds a text list of error rows. It gets its titles from a text resource service,
 * falling back to DefaultTextResourceService when none is injected.
 */
namespace BulkPDF_Business_Client_Shared.Services;

public sealed class MessageExceptionDialogService : IExceptionDialogService
{
    private readonly IMessageDialogService messageDialogService;

    public MessageExceptionDialogService(IMessageDialogService messageDialogService)
    {
        this.messageDialogService = messageDialogService;
    }

    public async Task<ExceptionDialogResult> ShowExceptionAsync(ExceptionReport report)
    {
        // Two newlines put the support code in its own paragraph after the exception text.
        await messageDialogService.ShowErrorAsync("BulkPDF Business", $"{report.ExceptionText}{Environment.NewLine}{Environment.NewLine}Support code: {report.SupportCode}");
        return ExceptionDialogResult.DoNotSend;
    }
}

public sealed class MessageLicenseActivationDialogService : ILicenseActivationDialogService
{
    private readonly IMessageDialogService messageDialogService;

    public MessageLicenseActivationDialogService(IMessageDialogService messageDialogService)
    {
        this.messageDialogService = messageDialogService;
    }

    public async Task<LicenseActivationDialogResult> ShowLicenseActivationAsync()
    {
        await messageDialogService.ShowInfoAsync("License activation", "No license activation dialog is registered for this host.");
        return LicenseActivationDialogResult.Canceled;
    }
}

public sealed class MessageSqlServerConnectionDialogService : ISqlServerConnectionDialogService
{
    private readonly IMessageDialogService messageDialogService;

    public MessageSqlServerConnectionDialogService(IMessageDialogService messageDialogService)
    {
        this.messageDialogService = messageDialogService;
    }

    public async Task<string> BuildConnectionStringAsync(string? initialConnectionString = null)
    {
        await messageDialogService.ShowInfoAsync("SQL Server connection", "No SQL Server connection dialog is registered for this host.");
        // Returns an empty string rather than null, so callers get a non-null value that holds no
        // connection settings.
        return string.Empty;
    }
}

public sealed class MessageTroubleshootingDialogService : ITroubleshootingDialogService
{
    private readonly IMessageDialogService messageDialogService;
    private readonly ITextResourceService textResourceService;

    public MessageTroubleshootingDialogService(IMessageDialogService messageDialogService, ITextResourceService? textResourceService = null)
    {
        this.messageDialogService = messageDialogService;
        // A null resource service is replaced here, so the GetString calls below never run against
        // a null field.
        this.textResourceService = textResourceService ?? new DefaultTextResourceService();
    }

    public Task ShowTroubleshootingAsync(IReadOnlyList<TroubleshootingErrorRow> errors)
    {
        // Null and empty lists both show the NoStandardErrorsFound text. Otherwise only the first
        // 20 rows are listed, one per line: 25 errors yield 20 lines and the last 5 are not shown.
        // The row's Value is not part of the line.
        var message = errors is null || errors.Count == 0
            ? textResourceService.GetString("NoStandardErrorsFound")
            : string.Join(
                Environment.NewLine,
                errors.Take(20).Select(error => $"Row {error.RowID}: {error.Field} ({error.FieldType}) - {error.Message}"));
        return messageDialogService.ShowInfoAsync(textResourceService.GetString("Troubleshooting"), message);
    }
}
