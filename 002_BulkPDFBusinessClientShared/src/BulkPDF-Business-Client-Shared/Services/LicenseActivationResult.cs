/*
 * Returned by activation; the flag is true when the stored confirmation already held the same key.
 */
namespace BulkPDF_Business_Client_Shared.Services;

public sealed record LicenseActivationResult
{
    public bool WasAlreadyActivated { get; init; }
}
