/*
 * License summary for the landing view; until values are set it describes an unchecked demo, with
 * IsDemo true, support code DEMO and a not-checked status.
 */
namespace BulkPDF_Business_Client_Shared.Services;

public sealed record LandingLicenseInfo
{
    public string ActivationsText { get; init; } = string.Empty;

    public DateTime? ExpiresAt { get; init; }

    public bool HasLicenseConfirmation { get; init; }

    public bool IsDemo { get; init; } = true;

    public string Message { get; init; } = string.Empty;

    public bool RequiresAttention { get; init; }

    public string StatusText { get; init; } = "Not checked yet.";

    public string SupportCode { get; init; } = "DEMO";
}
