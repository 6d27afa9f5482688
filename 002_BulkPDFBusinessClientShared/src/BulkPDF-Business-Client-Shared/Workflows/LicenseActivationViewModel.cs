/*
 * Drives a license-activation dialog in two steps. VerifyKey sends the typed code to the
 * activation service; only an active result stores the returned key, locks the input and enables
 * activation, while every failure path resets through SetInvalidLicenseStatus. ActivateLicense
 * then activates the stored key and raises CloseRequested with Activated, and Abort raises it with
 * Canceled. Verification must therefore come first, and CanActivateLicense gates the activate
 * command until it succeeds.
 */
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.License;
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.Properties;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed partial class LicenseActivationViewModel : ObservableObject
{
    private readonly ILicenseActivationService licenseActivationService;
    private readonly ITextResourceService textResourceService;
    /// <summary>
    /// Key from the last successful verification; null means no verified key is held.
    /// </summary>
    private LicenseKey? licenseKey;

    /// <summary>
    /// Changing this flag also refreshes the enabled state of the activate command.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateLicenseCommand))]
    private bool canActivateLicense;

    [ObservableProperty]
    private string expiresAtText = "-";

    [ObservableProperty]
    private bool isLicenseCodeEnabled = true;

    [ObservableProperty]
    private bool licenseIsValid;

    [ObservableProperty]
    private string licenseCode = string.Empty;

    [ObservableProperty]
    private string statusMessage = string.Empty;

    public LicenseActivationViewModel(ILicenseActivationService licenseActivationService, ITextResourceService? textResourceService = null)
    {
        this.licenseActivationService = licenseActivationService ?? throw new ArgumentNullException(nameof(licenseActivationService));
        // Without a supplied service a default one is created, so text lookups never hit a null
        // reference.
        this.textResourceService = textResourceService ?? new DefaultTextResourceService();
        StatusMessage = this.textResourceService.GetString("EnterLicenseKeyAndVerifyBeforeActivation");
    }

    public event EventHandler<LicenseActivationDialogResult>? CloseRequested;

    [RelayCommand]
    public void Abort()
    {
        CloseRequested?.Invoke(this, LicenseActivationDialogResult.Canceled);
    }

    [RelayCommand(CanExecute = nameof(CanActivateLicense))]
    public void ActivateLicense()
    {
        // Guards a direct call that skips the command's CanExecute check.
        if (licenseKey == null)
        {
            SetInvalidLicenseStatus(textResourceService.GetString("VerifyValidLicenseKeyBeforeActivation"));
            return;
        }

        try
        {
            LicenseActivationResult result = licenseActivationService.ActivateLicense(licenseKey);
            // The status text is set before the close request, so a handler that reads it sees the
            // final message.
            StatusMessage = result.WasAlreadyActivated
                ? textResourceService.GetString("SoftwareLicenseKeyIsAlreadyActivated")
                : textResourceService.GetString("LicenseWasSuccessfullyActivated");
            CloseRequested?.Invoke(this, LicenseActivationDialogResult.Activated);
        }
        catch (Exception ex)
        {
            // On failure the exception is logged, its message is shown, and the state is reset, so
            // the key must be verified again before another attempt.
            Logging.Error(ex);
            SetInvalidLicenseStatus(ex.Message);
        }
    }

    [RelayCommand]
    public void VerifyKey()
    {
        try
        {
            LicenseVerificationResult result = licenseActivationService.VerifyLicenseKey(LicenseCode);
            switch (result.Outcome)
            {
                case LicenseVerificationOutcome.InvalidStructure:
                    SetInvalidLicenseStatus(Resources.LicenseKeyStructureIsWrong);
                    break;
                case LicenseVerificationOutcome.ServerUnavailable:
                    SetInvalidLicenseStatus(Resources.CouldNotConnectToTheServerEitherTheServer);
                    break;
                case LicenseVerificationOutcome.UnknownLicenseKey:
                    SetInvalidLicenseStatus(Resources.LicenseKeyIsUnkown);
                    break;
                case LicenseVerificationOutcome.VerifiedActive:
                    // Only this branch unlocks activation, storing the key object returned by the
                    // service rather than the typed text.
                    ExpiresAtText = result.ExpiresAt.ToString();
                    IsLicenseCodeEnabled = false;
                    LicenseIsValid = true;
                    licenseKey = result.LicenseKey;
                    CanActivateLicense = true;
                    StatusMessage = textResourceService.GetString("LicenseKeyIsValid");
                    break;
                case LicenseVerificationOutcome.VerifiedExpired:
                    // An expired key still shows its expiry date while being rejected as invalid.
                    ExpiresAtText = result.ExpiresAt.ToString();
                    SetInvalidLicenseStatus(Resources.TheLicenseKeyHasAlreadyExpired);
                    break;
                // A NoChange outcome leaves every property and the stored key as they were.
                case LicenseVerificationOutcome.NoChange:
                    break;
            }
        }
        catch (Exception ex)
        {
            Logging.Error(ex);
            SetInvalidLicenseStatus(ex.Message);
        }
    }

    /// <summary>
    /// Returns the dialog to its unverified state: input unlocked, stored key dropped, activation
    /// disabled. ExpiresAtText is not reset, so a date shown earlier stays visible.
    /// </summary>
    private void SetInvalidLicenseStatus(string message)
    {
        LicenseIsValid = false;
        IsLicenseCodeEnabled = true;
        licenseKey = null;
        CanActivateLicense = false;
        StatusMessage = message;
    }
}
