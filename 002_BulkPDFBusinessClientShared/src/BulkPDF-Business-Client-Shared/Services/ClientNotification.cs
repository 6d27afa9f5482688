/*
 * Immutable message with a severity; each instance gets a new GUID id in 32 hex digits, so two
 * notifications with identical text stay distinct.
 */
namespace BulkPDF_Business_Client_Shared.Services;

public sealed class ClientNotification
{
    public ClientNotification(ClientNotificationSeverity severity, string message)
    {
        Id = Guid.NewGuid().ToString("N");
        Severity = severity;
        Message = message;
    }

    public string Id { get; }

    public ClientNotificationSeverity Severity { get; }

    public string Message { get; }

    public bool IsError => Severity == ClientNotificationSeverity.Error;
}
