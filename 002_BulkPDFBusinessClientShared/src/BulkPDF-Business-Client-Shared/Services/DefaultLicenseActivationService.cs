/*
 * Wraps the license manager for the client: activation goes online and writes a confirmation file,
 * and verification checks a typed key's structure, looks it up online and turns the answer, or an
 * unknown-key exception, into a LicenseVerificationOutcome. Both methods use LicenseManager's
 * shared Instance and keep no state of their own.
 */
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.License;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultLicenseActivationService : ILicenseActivationService
{
    public LicenseActivationResult ActivateLicense(LicenseKey licenseKey)
    {
        ArgumentNullException.ThrowIfNull(licenseKey);

        // Stays false when no confirmation exists or it holds no key; the comparison ignores case,
        // so a stored key differing only in letter case still counts as already activated.
        var wasAlreadyActivated = false;

        if (LicenseManager.TryGetLicenseConfirmationIfExists(out var licenseConfirmation))
        {
            wasAlreadyActivated = licenseConfirmation.LicenseKey is not null
                && string.Equals(
                    licenseConfirmation.LicenseKey,
                    licenseKey.KeyString,
                    StringComparison.OrdinalIgnoreCase);
        }

        // Online activation runs whether or not the key matched, so re-entering an already active
        // key still goes through the server.
        LicenseManager.Instance.ActivateOnlineAndCreateLicenseConfirmationFile(licenseKey);

        return new LicenseActivationResult
        {
            WasAlreadyActivated = wasAlreadyActivated
        };
    }

    public LicenseVerificationResult VerifyLicenseKey(string licenseCode)
    {
        // A null code stays null after the null-conditional trim and lands in the InvalidStructure
        // branch, as do blank codes, so no server request is made for them.
        var normalizedLicenseCode = licenseCode?.Trim();

        if (string.IsNullOrWhiteSpace(normalizedLicenseCode)
            || !LicenseKey.HasValidKeyStructure(normalizedLicenseCode))
        {
            return new LicenseVerificationResult
            {
                Outcome = LicenseVerificationOutcome.InvalidStructure
            };
        }

        try
        {
            var licenseKey = new LicenseKey(normalizedLicenseCode);
            var licenseInfo = LicenseManager.Instance.FetchLicenseInfoOnline(licenseKey);

            if (licenseInfo is null)
            {
                Logging.Error(BulkPDF_Business_Core.Properties.Resources.CouldNotConnectToTheServerEitherTheServer);

                return new LicenseVerificationResult
                {
                    Outcome = LicenseVerificationOutcome.ServerUnavailable
                };
            }

            // The comparison is inclusive: an ExpiresAt equal to the current UTC time counts as
            // expired. Only the active result carries the parsed key.
            return DateTime.UtcNow >= licenseInfo.ExpiresAt
                ? new LicenseVerificationResult
                {
                    Outcome = LicenseVerificationOutcome.VerifiedExpired,
                    ExpiresAt = licenseInfo.ExpiresAt
                }
                : new LicenseVerificationResult
                {
                    Outcome = LicenseVerificationOutcome.VerifiedActive,
                    ExpiresAt = licenseInfo.ExpiresAt,
                    LicenseKey = licenseKey
                };
        }
        catch (BulkPDF_Business_Core.CustomExceptions.LicenseKeyIsUnkownException)
        {
            // Only an unknown key becomes an outcome; any other exception from parsing or the
            // online lookup reaches the caller.
            return new LicenseVerificationResult
            {
                Outcome = LicenseVerificationOutcome.UnknownLicenseKey
            };
        }
    }
}
