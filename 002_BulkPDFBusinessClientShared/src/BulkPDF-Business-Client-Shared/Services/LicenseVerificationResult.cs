/*
 * Result of a key check; ExpiresAt keeps its default unless the key was verified, and LicenseKey
 * is set only for active licenses.
 */
using BulkPDF_Business_Core.License;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed record LicenseVerificationResult
{
    public DateTime ExpiresAt { get; init; }

    public LicenseKey? LicenseKey { get; init; }

    public LicenseVerificationOutcome Outcome { get; init; }
}
