namespace BulkPDF_Business_Core.License;

public sealed class LicenseInfo
{
    public DateTime ExpiresAt { get; set; }

    public int TimesActivated { get; set; }

    public int TimesActivatedMax { get; set; }
}

public sealed class LicenseConfirmation
{
    public string LicenseKey { get; set; } = string.Empty;

    public DateTime ExpireDate { get; set; }
}

public sealed class LicenseManager
{
    public static LicenseManager Instance { get; } = new();

    public string SupportCode { get; set; } = string.Empty;

    public bool IsDemo { get; set; } = true;

    public static bool TryLogout() => throw new NotImplementedException();

    public static bool TryGetLicenseConfirmationIfExists(out LicenseConfirmation licenseConfirmation) => throw new NotImplementedException();

    public LicenseConfirmation? CheckIfLicenseConfirmationFileExistsAndValidOffline() => throw new NotImplementedException();

    public LicenseInfo? CheckIfLicenseConfirmationIsValidOnline(LicenseConfirmation licenseConfirmation) => throw new NotImplementedException();

    public LicenseInfo? FetchLicenseInfoOnline(LicenseKey licenseKey) => throw new NotImplementedException();

    public void ActivateOnlineAndCreateLicenseConfirmationFile(LicenseKey licenseKey) => throw new NotImplementedException();
}
