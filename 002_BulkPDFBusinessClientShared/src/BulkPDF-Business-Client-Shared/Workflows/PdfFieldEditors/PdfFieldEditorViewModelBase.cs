using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public abstract class PdfFieldEditorViewModelBase : ObservableObject
{
    private bool isInitializing;

    protected PdfFieldEditorViewModelBase(string title)
    {
        Title = title;
    }

    public bool HasChanges { get; private set; }

    public string Title { get; }

    protected bool IsInitializing => isInitializing;

    /// <summary>
    /// Executes <paramref name="action"/> while change tracking is disabled.
    /// Setting <see cref="isInitializing"/> suppresses
    /// <see cref="MarkChanged"/> calls from property setters during
    /// constructor-level initialisation.
    /// </summary>
    /// <param name="action">The initialisation logic to execute.</param>
    protected void Initialize(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);

        isInitializing = true;

        try
        {
            action();
        }
        finally
        {
            // Resets the flag even if the action throws, so later edits are still tracked.
            isInitializing = false;
        }
    }

    protected void MarkChanged()
    {
        // HasChanges only ever moves from false to true, so the change notification is raised once
        // per editor.
        if (HasChanges || IsInitializing)
        {
            return;
        }

        HasChanges = true;
        OnPropertyChanged(nameof(HasChanges));
    }
}
