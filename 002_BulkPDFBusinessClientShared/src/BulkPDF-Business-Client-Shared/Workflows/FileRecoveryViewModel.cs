/*
 * Drives a dialog for repairing a configuration file reference whose validation failed or left
 * mapping warnings. The user can pick another file, retry, or enter a PDF password. Each attempt
 * runs ConfigurationFileValidator.Validate on a thread-pool task, and UpdateValidation turns the
 * result into status, details and warning text. The dialog ends through Continue, RemoveMissing or
 * Cancel, which set the outcome flags and raise CloseRequested. The shared closed and IsBusy flags
 * block overlapping checks and drop results that arrive after closing.
 */
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.Configuration.Recovery;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed partial class FileRecoveryViewModel : ObservableObject
{
    private readonly Func<ConfigurationFileReference, Task<string?>> pickFile;
    private readonly Func<Task<string?>> requestPassword;
    private readonly ITextResourceService text;
    /// <summary>
    /// Starts as the reference's stored password and changes only when requestPassword returns a
    /// non-null answer. Every later validation uses it.
    /// </summary>
    private string password;
    /// <summary>
    /// Set by Continue, RemoveMissing or Cancel. After that, commands return early and pending
    /// validation results are ignored.
    /// </summary>
    private bool closed;
    /// <summary>
    /// Latest validation result, which starts as the failure passed to the constructor.
    /// </summary>
    private FileValidationResult? validation;

    [ObservableProperty]
    private string candidatePath;

    [ObservableProperty]
    private string status;

    [ObservableProperty]
    private string details;

    [ObservableProperty]
    private string warnings;

    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private bool warningsAccepted;

    public FileRecoveryViewModel(
        ConfigurationFileReference reference,
        FileValidationResult failure,
        Func<ConfigurationFileReference, Task<string?>> pickFile,
        Func<Task<string?>> requestPassword,
        ITextResourceService? text = null,
        bool allowMissingElementRemoval = false)
    {
        Reference = reference ?? throw new ArgumentNullException(nameof(reference));
        this.pickFile = pickFile ?? throw new ArgumentNullException(nameof(pickFile));
        this.requestPassword = requestPassword ?? throw new ArgumentNullException(nameof(requestPassword));
        this.text = text ?? new DefaultTextResourceService();
        // The removal option appears only when the caller allows it and the reference supports it.
        ShowRemoveMissingElements = allowMissingElementRemoval && reference.SupportsMissingElementRemoval;
        candidatePath = reference.StoredPath;
        password = reference.Password;
        // Must run before the opening texts below, because OriginalReason copies the Warnings or
        // Status text this call produces.
        UpdateValidation(failure);
        // A result that is valid but has warnings means the file opened and only its mapping
        // failed, so it gets the mapping explanation.
        OpeningExplanation = Text(
            failure.IsValid && failure.HasWarnings
                ? "FileRecoveryOpeningMappingProblem"
                : "FileRecoveryOpeningFileProblem");
        OriginalReason = failure.IsValid && failure.HasWarnings ? Warnings : Status;
    }

    public event EventHandler? CloseRequested;

    public ConfigurationFileReference Reference { get; }
    public string OriginalPath => Reference.StoredPath ?? string.Empty;
    public string Title => Format("FileRecoveryTitle", Text("FileRecoveryKind" + Reference.Kind));
    public string ExpectedFormat => Format("FileRecoveryExpected", string.Join(", ", Reference.Patterns));
    public string Introduction => Text("FileRecoveryIntroduction");
    public string OpeningExplanation { get; }
    public string OriginalReason { get; }
    public string OriginalReasonLabel => Text("FileRecoveryOriginalReasonLabel");
    public string OriginalPathLabel => Text("FileRecoveryOriginalPath");
    public string CandidatePathLabel => Text("FileRecoveryCandidatePath");
    public string ChooseLabel => Text("FileRecoveryChoose");
    public string ChooseTooltip => Text("FileRecoveryChooseHelp");
    public string RetryLabel => Text("FileRecoveryRetry");
    public string RetryTooltip => Text("FileRecoveryRetryHelp");
    public string PasswordLabel => Text("FileRecoveryPassword");
    public string DetailsLabel => Text("FileRecoveryDetails");
    public string ContinueLabel => Text("FileRecoveryContinue");
    public string ContinueTooltip => Text("FileRecoveryContinueHelp");
    public string CancelLabel => Text("FileRecoveryCancel");
    public string WarningAcceptanceLabel => Text("FileRecoveryAcceptWarnings");
    public string RemoveMissingElementsLabel => Text("FileRecoveryRemoveMissingElements");
    public string RemoveMissingElementsTooltip => Text("FileRecoveryRemoveMissingElementsHelp");
    public bool Accepted { get; private set; }
    public bool RemoveMissingElements { get; private set; }
    public bool ShowRemoveMissingElements { get; }

    /// <summary>
    /// True only for a valid result that still has warnings, so removal is offered only for mapping
    /// gaps and not for a file that failed to open.
    /// </summary>
    public bool CanRemoveMissingElements
        => ShowRemoveMissingElements && !IsBusy && !closed
           && validation?.IsValid == true && HasWarnings;

    public FileValidationResult? Validation => validation;

    /// <summary>
    /// Validity alone is not enough when warnings exist; WarningsAccepted must also be true, and
    /// UpdateValidation clears it for each new result.
    /// </summary>
    public bool CanContinue => !IsBusy && validation?.IsValid == true && (!HasWarnings || WarningsAccepted);

    public bool CanSelectFile => !IsBusy && !closed;

    /// <summary>
    /// Asks for a password only when the reference supports PDF passwords and the last check failed
    /// with PdfPasswordRequired.
    /// </summary>
    public bool NeedsPassword => !IsBusy && Reference.SupportsPdfPassword
                                && validation?.Failure == FileValidationFailure.PdfPasswordRequired;

    public bool HasWarnings => validation?.HasWarnings == true;

    [RelayCommand(CanExecute = nameof(CanSelectFile))]
    private async Task ChooseAsync()
    {
        if (IsBusy || closed)
            return;
        string? selected = await pickFile(Reference);

        // A blank or cancelled selection keeps the current candidate and skips validation.
        if (!string.IsNullOrWhiteSpace(selected))
        {
            CandidatePath = selected;
            await ValidateCandidateAsync();
        }
    }

    [RelayCommand(CanExecute = nameof(CanSelectFile))]
    private async Task RetryAsync()
    {
        if (IsBusy || closed)
            return;
        await ValidateCandidateAsync();
    }

    [RelayCommand(CanExecute = nameof(NeedsPassword))]
    private async Task EnterPasswordAsync()
    {
        if (!NeedsPassword || closed)
            return;
        string? newPassword = await requestPassword();

        // Null leaves the stored password unchanged and skips revalidation, but an empty string is
        // still tried.
        if (newPassword is null)
            return;
        password = newPassword;
        await ValidateCandidateAsync();
    }

    [RelayCommand(CanExecute = nameof(CanContinue))]
    private void Continue()
    {
        if (!CanContinue || closed)
            return;
        // The outcome flags are set before the event so handlers read the final state.
        Accepted = true;
        closed = true;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand(CanExecute = nameof(CanRemoveMissingElements))]
    private void RemoveMissing()
    {
        if (!CanRemoveMissingElements)
            return;
        RemoveMissingElements = true;
        Accepted = true;
        closed = true;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    public void Cancel()
    {
        // Makes cancelling one-shot, so a second call raises no second CloseRequested.
        if (closed)
            return;
        closed = true;
        Accepted = false;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    public async Task ValidateCandidateAsync()
    {
        if (IsBusy || closed)
            return;
        IsBusy = true;
        Status = Text("FileRecoveryChecking");

        try
        {
            // Captures the path before leaving the UI thread so later edits to CandidatePath
            // cannot change what is checked.
            string pathToValidate = CandidatePath;
            var result = await Task.Run(() =>
                ConfigurationFileValidator.Validate(Reference, pathToValidate, password));

            // If the dialog closed during the check, it keeps its last shown state.
            if (!closed)
                UpdateValidation(result);
        }
        finally
        {
            // Resetting IsBusy also refreshes the commands through OnIsBusyChanged, even when
            // validation throws.
            IsBusy = false;
        }
    }

    private void UpdateValidation(FileValidationResult result)
    {
        validation = result;
        // Acceptance belongs to one result, so a new file must have its warnings accepted again.
        WarningsAccepted = false;
        // Failure keys are built from the enum name, so PdfPasswordRequired looks up
        // FileRecoveryFailurePdfPasswordRequired. A reference without password support shows
        // FileRecoveryLegacyPassword instead.
        Status = result.IsValid
            ? Text("FileRecoveryValid")
            : result.Failure == FileValidationFailure.PdfPasswordRequired
              && !Reference.SupportsPdfPassword
              ? Text("FileRecoveryLegacyPassword")
              : Text("FileRecoveryFailure" + result.Failure);
        Details = result.Exception?.ToString() ?? string.Empty;
        // Adds one line per non-empty category, with items joined by commas. Warnings is empty
        // when nothing is missing.
        var warningLines = new List<string>();

        if (result.MissingTables.Count > 0)
            warningLines.Add(Format("FileRecoveryMissingTables", string.Join(", ", result.MissingTables)));

        if (result.MissingColumns.Count > 0)
            warningLines.Add(Format("FileRecoveryMissingColumns", string.Join(", ", result.MissingColumns)));

        if (result.MissingPdfFields.Count > 0)
            warningLines.Add(Format("FileRecoveryMissingPdfFields", string.Join(", ", result.MissingPdfFields)));

        Warnings = string.Join(Environment.NewLine, warningLines);
        // HasWarnings reads the validation field rather than an observable property, so its change
        // is raised by hand.
        OnPropertyChanged(nameof(HasWarnings));
        RefreshActions();
    }

    partial void OnIsBusyChanged(bool value) => RefreshActions();
    partial void OnWarningsAcceptedChanged(bool value) => RefreshActions();
    /// <summary>
    /// The computed Can/Needs properties and the command states depend on IsBusy, closed,
    /// validation and WarningsAccepted, so each change re-raises all of them.
    /// </summary>
    private void RefreshActions()
    {
        OnPropertyChanged(nameof(CanContinue));
        OnPropertyChanged(nameof(NeedsPassword));
        OnPropertyChanged(nameof(CanSelectFile));
        OnPropertyChanged(nameof(CanRemoveMissingElements));
        ContinueCommand.NotifyCanExecuteChanged();
        RemoveMissingCommand.NotifyCanExecuteChanged();
        ChooseCommand.NotifyCanExecuteChanged();
        RetryCommand.NotifyCanExecuteChanged();
        EnterPasswordCommand.NotifyCanExecuteChanged();
    }

    private string Text(string key) => text.GetString(key)!;
    /// <summary>
    /// Inserts the value into the localized template using the current UI culture.
    /// </summary>
    private string Format(string key, string value)
        => string.Format(CultureInfo.CurrentUICulture, Text(key), value);
}
