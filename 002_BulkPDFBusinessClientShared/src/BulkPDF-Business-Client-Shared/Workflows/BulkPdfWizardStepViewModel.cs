/*
 * Holds bindable state for one wizard step: id, title, index and the optional flag are fixed at
 * construction, while IsLast, IsCurrent, IsEnabled and Status raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows;

/// <summary>
/// Bindable state for a bulk PDF wizard step.
/// </summary>
public sealed partial class BulkPdfWizardStepViewModel : ObservableObject
{
    public BulkPdfWizardStepViewModel(
        BulkPdfWizardStepId id,
        string title,
        int index,
        bool isOptionalAdditionalStep = false,
        bool isLast = false)
    {
        Id = id;
        Title = title;
        Index = index;
        IsOptionalAdditionalStep = isOptionalAdditionalStep;
        IsLast = isLast;
    }

    public BulkPdfWizardStepId Id { get; }

    /// <summary>
    /// One-based number for display, so index 0 shows as 1.
    /// </summary>
    public int DisplayIndex => Index + 1;

    public int Index { get; }

    public bool IsOptionalAdditionalStep { get; }

    public bool ShowArrow => !IsLast;

    public string Title { get; }

    public bool IsLast
    {
        get => isLast;
        internal set
        {
            // SetProperty returns true only when the value changes, so ShowArrow, which derives
            // from IsLast, is re-announced just then; without this its bindings would go stale.
            if (SetProperty(ref isLast, value))
            {
                OnPropertyChanged(nameof(ShowArrow));
            }
        }
    }

    [ObservableProperty]
    private bool isCurrent;

    private bool isLast;

    [ObservableProperty]
    private bool isEnabled = true;

    [ObservableProperty]
    private string status = "Pending";
}
