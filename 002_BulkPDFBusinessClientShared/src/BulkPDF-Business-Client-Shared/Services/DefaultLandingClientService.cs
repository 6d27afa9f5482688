/*
 * Backs the landing screen. Most settings properties read and write straight through to the shared
 * ini configuration, and language choices come lazily from the UI language catalog. The available
 * version is read as a text file from the channel's URL. GetLicenseInfo turns the license
 * manager's offline and online checks into a LandingLicenseInfo. It also sets the manager's demo
 * flag and support code as side effects that other code reading the manager will see.
 */
using System.Linq;
using System.Net.Http;

using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.Classes;

using BulkPDF_Business_Core.License;

using BulkPDF_Business_Core.CustomExceptions;
using BulkPDF_Business_Core.Properties;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultLandingClientService : ILandingClientService
{
    /// <summary>
    /// One static client is shared by all instances and reused for every version download.
    /// </summary>
    private static readonly HttpClient HttpClient = new();
    /// <summary>
    /// Queried from the catalog on first access to LanguageOptions and then cached for this
    /// instance.
    /// </summary>
    private readonly Lazy<IReadOnlyList<string>> languageOptions;

    public IReadOnlyList<string> VersionChannels { get; } = Enum.GetNames<VersionChannel>();

    public DefaultLandingClientService()
    {
        this.languageOptions = new Lazy<IReadOnlyList<string>>(UiLanguageCatalog.GetLanguageOptions);
    }

    public bool AutomaticallyJumpToTheLastPossiblePageAtStartup
    {
        get => IniConfiguration.Instance.AutomaticallyJumpToTheLastPossiblePageAtStartup;
        set => IniConfiguration.Instance.AutomaticallyJumpToTheLastPossiblePageAtStartup = value;
    }

    public IReadOnlyList<string> LanguageOptions => this.languageOptions.Value;

    /// <summary>
    /// Maps the stored language code to the matching entry of the options list.
    /// </summary>
    public string CurrentLanguageSelection => UiLanguageCatalog.GetLanguageSelection(this.LanguageOptions, IniConfiguration.Instance.Language);

    public bool OpenOutputDirectoryAfterProcessEnd
    {
        get => IniConfiguration.Instance.OpenOutputDirectoryAfterProcessEnd;
        set => IniConfiguration.Instance.OpenOutputDirectoryAfterProcessEnd = value;
    }

    public bool OverwriteExistingFilesWithoutAsking
    {
        get => IniConfiguration.Instance.OverwriteExistingFilesWithoutAsking;
        set => IniConfiguration.Instance.OverwriteExistingFilesWithoutAsking = value;
    }

    public string InstalledVersion => StaticHelperCore.Version;

    public string SoftwareVersionChannel
    {
        get
        {
            var configuredChannel = IniConfiguration.Instance.SoftwareVersionChannel;
            // A blank stored channel falls back to the first enum name, so a fresh install shows a
            // channel without writing one to the configuration.
            return string.IsNullOrWhiteSpace(configuredChannel)
                ? this.VersionChannels.FirstOrDefault() ?? VersionChannel.Stable.ToString()
                : configuredChannel;
        }
        set => IniConfiguration.Instance.SoftwareVersionChannel = value;
    }

    public void ApplyLanguageSelection(string selectedLanguage)
    {
        // Input that does not parse to a code leaves the stored language unchanged.
        var parsedLanguage = UiLanguageCatalog.ParseLanguageCode(selectedLanguage);
        if (!string.IsNullOrWhiteSpace(parsedLanguage))
            IniConfiguration.Instance.Language = parsedLanguage!;
    }

    public async Task<string> DownloadAvailableVersionAsync(string versionChannel)
    {
        var versionUrl = VersionHelper.GetCrossPlatformChannelVersionUrl(versionChannel) + "Version.txt";
        // GetStringAsync throws on a non-success status, and the exception reaches the caller.
        var availableVersion = await HttpClient.GetStringAsync(versionUrl);
        // Trimmed so a trailing newline in the file does not break a later version comparison.
        return availableVersion.Trim();
    }

    /// <summary>
    /// No offline confirmation means demo mode. A valid one sets licensed state and then tries the
    /// online check, which can add activation data or downgrade to a demo or unavailable status.
    /// Exceptions from the offline check are handled by the outer catches, and every non-exception
    /// path goes through ApplyExpiryStatus.
    /// </summary>
    public LandingLicenseInfo GetLicenseInfo()
    {
        try
        {
            var licenseConfirmation = LicenseManager.Instance.CheckIfLicenseConfirmationFileExistsAndValidOffline();
            if (licenseConfirmation == null)
            {
                LicenseManager.Instance.IsDemo = true;
                return new LandingLicenseInfo
                {
                    HasLicenseConfirmation = false,
                    IsDemo = true,
                    StatusText = "Demo mode",
                    SupportCode = LicenseManager.Instance.SupportCode
                };
            }

            LicenseManager.Instance.IsDemo = false;
            // The support code becomes the license key before any status is built, so every later
            // status reports it.
            LicenseManager.Instance.SupportCode = licenseConfirmation.LicenseKey;

            var status = new LandingLicenseInfo
            {
                HasLicenseConfirmation = true,
                IsDemo = false,
                StatusText = "Licensed",
                ExpiresAt = licenseConfirmation.ExpireDate,
                SupportCode = LicenseManager.Instance.SupportCode
            };

            try
            {
                var checkResult = LicenseManager.Instance.CheckIfLicenseConfirmationIsValidOnline(licenseConfirmation);
                if (checkResult != null)
                {
                    // Copies the record with the online values. Example: 3 activations of a
                    // maximum 5 gives "3/5", and the online expiry replaces the offline one.
                    status = status with
                    {
                        ActivationsText = checkResult.TimesActivated + "/" + checkResult.TimesActivatedMax,
                        ExpiresAt = checkResult.ExpiresAt
                    };
                }
            }
            catch (Exception ex) when (ex is LicenseKeyIsCurrentlyAlreadyInUseByMultipleDevice)
            {
                status = CreateDemoStatus(Resources.TheLicenseKeyIsCurrentlyAlreadyUsedByTooManyDevices, hasLicenseConfirmation: true);
            }
            catch (Exception ex) when (ex is LicenseKeyIsNotValidByCheck)
            {
                status = CreateDemoStatus(Resources.LicenseKeyIsNotValidByCheck, hasLicenseConfirmation: true);
            }
            catch (Exception ex)
            {
                // An unrecognized online failure, such as a network error, replaces the licensed
                // status. The manager's demo flag stays false from the assignment above.
                status = HandleUnknownException(ex);
            }

            // Demo and unavailable statuses carry no expiry, so this only changes a licensed
            // status.
            return ApplyExpiryStatus(status);
        }
        catch (Exception ex) when (ex is LicenseKeyAlreadyExpiredException)
        {
            // Thrown by the offline check, so the status is built without trying the online check.
            return CreateDemoStatus(Resources.TheLicenseKeyHasAlreadyExpired, hasLicenseConfirmation: true);
        }
        catch (Exception ex) when (ex is LicenseConfirmationDeviceIdDoesNotMatchWithTheCurrentOneException)
        {
            return CreateDemoStatus(Resources.TheDeviceIDInTheLicenseConfirmationFileDoesNotMatchTheCurrentDeviceID, hasLicenseConfirmation: true);
        }
        catch (Exception ex)
        {
            return HandleUnknownException(ex);
        }
    }

    public string GetUpdateTarget(string versionChannel)
        => VersionHelper.GetCrossPlatformChannelVersionUrl(versionChannel) + VersionHelper.GetCrossPlatformUpdateFileName();

    /// <summary>
    /// Uses local time. With 10 days left, the message becomes the 14-day warning and attention is
    /// set. With 20 days left, the message is kept but attention is set. With 40 days left, both
    /// stay as passed in. An expired date gives negative days and falls in the first case.
    /// </summary>
    private static LandingLicenseInfo ApplyExpiryStatus(LandingLicenseInfo licenseInfo)
    {
        if (!licenseInfo.ExpiresAt.HasValue)
            return licenseInfo;

        var daysToExpire = (licenseInfo.ExpiresAt.Value - DateTime.Now).TotalDays;
        return licenseInfo with
        {
            Message = daysToExpire <= 14 ? ClientText.Get("LicenseExpiresIn14Days") : licenseInfo.Message,
            RequiresAttention = daysToExpire < 30 || licenseInfo.RequiresAttention
        };
    }

    private static LandingLicenseInfo CreateDemoStatus(string message, bool hasLicenseConfirmation = false)
    {
        // Side effect: every demo status also puts the license manager into demo mode.
        LicenseManager.Instance.IsDemo = true;

        return new LandingLicenseInfo
        {
            HasLicenseConfirmation = hasLicenseConfirmation,
            IsDemo = true,
            Message = message,
            RequiresAttention = true,
            StatusText = "Demo mode",
            SupportCode = LicenseManager.Instance.SupportCode
        };
    }

    /// <summary>
    /// Logged at both debug and error level. The exception message is shown to the user, and the
    /// manager's demo flag is left as it was.
    /// </summary>
    private static LandingLicenseInfo HandleUnknownException(Exception ex)
    {
        Logging.Debug(ex);
        Logging.Error(ex);

        return new LandingLicenseInfo
        {
            Message = ex.Message,
            RequiresAttention = true,
            StatusText = "License status unavailable",
            SupportCode = LicenseManager.Instance.SupportCode
        };
    }
}
