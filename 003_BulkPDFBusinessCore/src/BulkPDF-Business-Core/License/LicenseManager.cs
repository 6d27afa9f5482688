/*
 * Checks, activates and ends this device's license against a license server, and stores the
 * server's signed confirmation as JSON in the working directory. Send maps 404 and 409 to license
 * exceptions and turns network failures and timeouts into null, which Read passes on. A stored
 * confirmation counts only if it is unexpired, was made for this device and carries a valid vendor
 * RSA signature. Instance starts in demo mode.
 */
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using BulkPDF_Business_Core.CustomExceptions;
using BulkPDF_Business_Core.PlatformSpecific.PlatformServices;
using BulkPDF_Business_Core.Properties;
using Newtonsoft.Json;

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

    public string DeviceId { get; set; } = string.Empty;

    public string Signature { get; set; } = string.Empty;
}

public sealed class LicenseManager
{
    private const string VendorPublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA0EEPjOcw3NC+OQxd+35EXfWwV3cld/SfuJ8G0YVn6ZMwZCfd3wCVr31EpDHclnfjSEVvsbNDibpGPh2BlFJBXbErS8Y239xY1f2LMYpnZPKchnXwdXH7p+ajF2D6sMtQbBiCM9Wnc2QkT2lrllD869aLFnXSMbETIr2CVYZZ253+9gVWt6IGQiEJv83i2LhAHb6VNzG5B83uHMIFd6ZwhX+CwoWdRaxi23yZy1ONLIVYnYhZM/fVmiMZl+wWS00sXtyKsdVBfavPDArzPC9rjmhaIikCMvWLqTx8WlJ+nbIeUrtEDAC22jDT1R0wks7k+GeXjQdkVoadNxKBPvAoewIDAQAB";
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(5) };
    /// <summary>
    /// Computed once: DEMO- plus the first ten uppercase hex digits of the SHA-256 of the device
    /// ID, fifteen characters in all.
    /// </summary>
    private readonly Lazy<string> demoSupportCode = new(() => "DEMO-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(DeviceId)))[..10]);
    private string supportCode = string.Empty;

    public static LicenseManager Instance { get; } = new();

    internal static string ConfirmationFilePath => Path.Combine(StaticHelperCore.WorkingDirectoryPath, "LicenseConfirmation.json");

    public string SupportCode
    {
        // In demo mode the value that was set stays hidden behind the device-derived code.
        get => IsDemo ? demoSupportCode.Value : supportCode;
        set => supportCode = value;
    }

    public bool IsDemo { get; internal set; } = true;

    private static string DeviceId => PlatformHelper.Current.GetDeviceId();

    public static bool TryLogout()
    {
        try
        {
            // The file is deleted and demo mode restored only after the server has answered the
            // logout.
            if (!TryGetLicenseConfirmationIfExists(out var licenseConfirmation)
                || Send(HttpMethod.Post, "logout", licenseConfirmation.LicenseKey) == null)
                return false;
            File.Delete(ConfirmationFilePath);
            Instance.IsDemo = true;
            return true;
        }
        catch (Exception exception)
        {
            Logging.Error(exception);
            return false;
        }
    }

    public static bool TryGetLicenseConfirmationIfExists(out LicenseConfirmation licenseConfirmation)
    {
        licenseConfirmation = null!;
        try
        {
            if (File.Exists(ConfirmationFilePath))
                licenseConfirmation = JsonConvert.DeserializeObject<LicenseConfirmation>(File.ReadAllText(ConfirmationFilePath))!;
        }
        catch (Exception exception)
        {
            Logging.Error(exception);
        }

        // A file holding JSON null also gives false; read or parse errors are logged and give
        // false.
        return licenseConfirmation != null;
    }

    public LicenseConfirmation? CheckIfLicenseConfirmationFileExistsAndValidOffline()
    {
        if (!TryGetLicenseConfirmationIfExists(out var licenseConfirmation))
            return null;
        // The checks run in this order: expiry and a device mismatch throw, while a bad signature
        // only gives null.
        if (DateTime.Now >= licenseConfirmation.ExpireDate)
            throw new LicenseKeyAlreadyExpiredException();
        if (licenseConfirmation.DeviceId != DeviceId)
            throw new LicenseConfirmationDeviceIdDoesNotMatchWithTheCurrentOneException();
        return IsSignedByVendor(licenseConfirmation) ? licenseConfirmation : null;
    }

    public LicenseInfo? CheckIfLicenseConfirmationIsValidOnline(LicenseConfirmation licenseConfirmation)
    {
        try
        {
            return Read<LicenseInfo>(Send(HttpMethod.Get, "check", licenseConfirmation.LicenseKey));
        }
        catch (LicenseKeyIsUnkownException)
        {
            // A 404 means the server does not know the key, so the stored confirmation is dropped;
            // a network failure gives null instead.
            File.Delete(ConfirmationFilePath);
            throw new LicenseKeyIsNotValidByCheck();
        }
    }

    public LicenseInfo? FetchLicenseInfoOnline(LicenseKey licenseKey)
        => Read<LicenseInfo>(Send(HttpMethod.Get, "info", licenseKey.KeyString));

    public void ActivateOnlineAndCreateLicenseConfirmationFile(LicenseKey licenseKey)
    {
        var licenseConfirmation = Read<LicenseConfirmation>(Send(HttpMethod.Post, "activate", licenseKey.KeyString))
            ?? throw new HttpRequestException(Resources.CouldNotConnectToTheServerEitherTheServer);
        // Overwriting these with local values makes the check below pass only if the server signed
        // exactly this key for this device.
        licenseConfirmation.LicenseKey = licenseKey.KeyString;
        licenseConfirmation.DeviceId = DeviceId;
        if (!IsSignedByVendor(licenseConfirmation))
            throw new LicenseKeyIsNotValidByCheck();
        File.WriteAllText(ConfirmationFilePath, JsonConvert.SerializeObject(licenseConfirmation));
    }

    private static bool IsSignedByVendor(LicenseConfirmation licenseConfirmation)
    {
        using var rsa = RSA.Create();
        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(VendorPublicKey), out _);
        // The signed text is key|device|expiry, with the expiry in round-trip O format. That
        // format's suffix depends on the date's Kind, so a date read back with another Kind fails
        // to verify.
        var data = Encoding.UTF8.GetBytes(licenseConfirmation.LicenseKey + "|" + licenseConfirmation.DeviceId + "|"
            + licenseConfirmation.ExpireDate.ToString("O", CultureInfo.InvariantCulture));
        try
        {
            return rsa.VerifyData(data, Convert.FromBase64String(licenseConfirmation.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (FormatException)
        {
            return false;
        }
    }

        private static T? Read<T>(string? json) where T : class
        => json == null ? null : JsonConvert.DeserializeObject<T>(json);

    private static string? Send(HttpMethod method, string action, string licenseKey)
    {
        // For the action check this is license/check?key=…&device=… under the server URL, with
        // both values escaped.
        var url = VersionHelper.ServerUrl + "license/" + action
            + "?key=" + Uri.EscapeDataString(licenseKey) + "&device=" + Uri.EscapeDataString(DeviceId);
        try
        {
            using var request = new HttpRequestMessage(method, url);
            using var response = HttpClient.Send(request);
            // Other non-success codes throw in EnsureSuccessStatusCode and end up as null below.
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw new LicenseKeyIsUnkownException();
            if (response.StatusCode == HttpStatusCode.Conflict)
                throw new LicenseKeyIsCurrentlyAlreadyInUseByMultipleDevice();
            response.EnsureSuccessStatusCode();
            using var reader = new StreamReader(response.Content.ReadAsStream());
            return reader.ReadToEnd();
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
        {
            // Only HTTP errors and cancellations, including the five-second timeout, are logged
            // and give null; other exceptions reach the caller.
            Logging.Error(exception, "license/" + action);
            return null;
        }
    }
}
