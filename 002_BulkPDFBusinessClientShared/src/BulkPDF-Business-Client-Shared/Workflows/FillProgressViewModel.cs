/*
 * Holds the observable progress state for a fill run, which a view binds to. Start resets the
 * counters and shows a preparing message, UpdateProgress pushes each new count and message and
 * derives a percentage, and Complete clears the active flag and sets a final message. The Abort
 * command sets IsAborted and then runs the optional callback given at construction.
 * ProgressSummary is computed rather than generated, so each method that changes the counters
 * raises its change notice by hand.
 */
using BulkPDF_Business_Client_Shared.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed partial class FillProgressViewModel : ObservableObject
{
    private readonly Action? abortAction;

    [ObservableProperty]
    private bool isActive;

    [ObservableProperty]
    private bool isAborted;

    [ObservableProperty]
    private int progressValue;

    [ObservableProperty]
    private string currentText = "0";

    [ObservableProperty]
    private string maxText = "0";

    [ObservableProperty]
    private string message = string.Empty;

    public FillProgressViewModel(Action? abortAction = null)
    {
        this.abortAction = abortAction;
    }

    public string ProgressSummary => CurrentText + " / " + MaxText;

    public void Start()
    {
        IsActive = true;
        IsAborted = false;
        CurrentText = "0";
        MaxText = "0";
        Message = ClientText.Get("PreparingProcess");
        ProgressValue = 0;
        // ProgressSummary has no backing field, so without this raise a bound view would keep
        // showing the old count pair.
        OnPropertyChanged(nameof(ProgressSummary));
    }

    public void Complete(string? message)
    {
        IsActive = false;
        IsAborted = false;
        Message = message ?? string.Empty;
    }

    public void UpdateProgress(FillProgressUpdate update)
    {
        UpdateProgress(update.Current, update.Max, update.Message);
    }

    public void UpdateProgress(int current, int max, string? message)
    {
        CurrentText = current.ToString();
        MaxText = max.ToString();
        Message = message ?? string.Empty;
        // The percentage is truncated, not rounded: current 3 and max 8 give 0.375 * 100 = 37.5,
        // stored as 37. A max of zero or less yields 0 instead of dividing by it.
        ProgressValue = max <= 0 ? 0 : (int)((current / (float)max) * 100);
        OnPropertyChanged(nameof(ProgressSummary));
    }

    [RelayCommand]
    private void Abort()
    {
        IsAborted = true;
        // The flag is set before the callback, and a null callback leaves only the flag set.
        abortAction?.Invoke();
    }
}
