/*
 * Provides shared state for editors that let the user pick where a normal field's value comes
 * from: nothing, a data-source column, a constant, or a form value. The constructor loads mode,
 * header selection and write protection from the field inside Initialize, so setters update UI
 * state but record no change. After that, the radio-style IsXSelected setters go through
 * SelectMode, which clears the other modes, writes the result into the field's ValueSource and
 * marks the editor changed. Derived editors supply the constant and form-value details by
 * overriding the virtual hooks, most of which are empty here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BulkPDF_Business_Core.CustomExceptions;
using BulkPDF_Business_Core.DocumentClasses.Fields;

namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public abstract class NormalFieldValueSourceEditorViewModelBase : PdfFieldEditorViewModelBase
{
    private readonly NormalField normalField;
    /// <summary>
    /// UI-side mode. SelectMode and InitializeFromFieldValueSource keep it in step with the field's
    /// ValueSource.
    /// </summary>
    private NormalFieldValueSourceMode selectedMode;
    private bool writeProtection;
    /// <summary>
    /// Header chosen in the UI. It is empty rather than null and is cleared whenever a mode other
    /// than DataSource is chosen.
    /// </summary>
    private string selectedDataSource = string.Empty;

    protected NormalFieldValueSourceEditorViewModelBase(
        string title,
        NormalField normalField,
        IEnumerable<string> dataSourceHeaders,
        bool isPdfXfa,
        bool showWriteProtection)
        : base(title)
    {
        this.normalField = normalField ?? throw new ArgumentNullException(nameof(normalField));

        FieldName = normalField.Name;
        FieldType = normalField.FieldType;
        IsWriteProtectionEnabled = !isPdfXfa;
        ShowWriteProtection = showWriteProtection;
        // Format "N" gives 32 hex digits without hyphens, with a new value for each editor
        // instance.
        InstanceId = Guid.NewGuid().ToString("N");

        // A null header list is treated as empty.
        foreach (var header in dataSourceHeaders ?? Array.Empty<string>())
            DataSourceHeaders.Add(header);

        // The lambda runs while IsInitializing is true, so the setters used during loading neither
        // commit to the field nor call MarkChanged. It also calls virtual hooks from the base
        // constructor, so any overrides run before the derived constructor body has run.
        Initialize(() =>
        {
            // Assigned to the backing field, so no PropertyChanged is raised for WriteProtection
            // during loading.
            writeProtection = normalField.FieldSetableOptions.WriteProtection;

            InitializeFromFieldValueSource();
        });
    }

    public ObservableCollection<string> DataSourceHeaders { get; } = new();

    public string FieldName { get; }

    public string FieldType { get; }

    public string InstanceId { get; }

    public bool IsConstantEnabled => SelectedMode == NormalFieldValueSourceMode.Constant;

    public bool IsConstantSelected
    {
        get => SelectedMode == NormalFieldValueSourceMode.Constant;

        set
        {
            // Setting false is ignored. Unchecking a radio button does nothing; only checking one
            // switches the mode. The same holds for the three setters below.
            if (value)
            {
                SelectMode(NormalFieldValueSourceMode.Constant);
            }
        }
    }

    public bool IsDataSourceEnabled => SelectedMode == NormalFieldValueSourceMode.DataSource;

    public bool IsDataSourceSelected
    {
        get => SelectedMode == NormalFieldValueSourceMode.DataSource;

        set
        {
            if (value)
            {
                SelectMode(NormalFieldValueSourceMode.DataSource);
            }
        }
    }

    public bool IsFormValueEnabled => SelectedMode == NormalFieldValueSourceMode.FormValue;

    public bool IsFormValueSelected
    {
        get => SelectedMode == NormalFieldValueSourceMode.FormValue;

        set
        {
            if (value)
            {
                SelectMode(NormalFieldValueSourceMode.FormValue);
            }
        }
    }

    public bool IsNoneSelected
    {
        get => SelectedMode == NormalFieldValueSourceMode.None;

        set
        {
            if (value)
            {
                SelectMode(NormalFieldValueSourceMode.None);
            }
        }
    }

    public bool IsWriteProtectionEnabled { get; }

    public string SelectedDataSource
    {
        get => selectedDataSource;

        set
        {
            // Commits only when the value actually changed, loading is over, and DataSource is the
            // active mode. In other modes the header is kept only in the UI.
            if (SetProperty(ref selectedDataSource, value) &&
                !IsInitializing &&
                SelectedMode == NormalFieldValueSourceMode.DataSource)
            {
                CommitDataSource(value);
            }
        }
    }

    public NormalFieldValueSourceMode SelectedMode
    {
        get => selectedMode;

        private set
        {
            // On a real change, all seven computed Is... properties are raised as well, since each
            // is derived from the mode.
            if (SetProperty(ref selectedMode, value))
            {
                RaiseModePropertiesChanged();
            }
        }
    }

    public bool ShowWriteProtection { get; }

    public bool WriteProtection
    {
        get => writeProtection;

        set
        {
            // During initialization only the backing value changes. Afterwards the field's
            // WriteProtection is updated and the editor is marked changed.
            if (SetProperty(ref writeProtection, value) && !IsInitializing)
            {
                normalField.FieldSetableOptions.WriteProtection = value;
                MarkChanged();
            }
        }
    }

    protected NormalField NormalField => normalField;

    /// <summary>
    /// Writes into the shared ValueSource. MarkChanged does nothing while initializing or once
    /// HasChanges is already set.
    /// </summary>
    protected void CommitConstant(string? value)
    {
        normalField.FieldSetableOptions.ValueSource.Constant = value;
        MarkChanged();
    }

    protected void InitializeFromFieldValueSource()
    {
        switch (normalField.FieldSetableOptions.ValueSource.GetFieldValueSourceType())
        {
            case ValueSourceType.DataSource:
                SelectedMode = NormalFieldValueSourceMode.DataSource;
                // When run inside Initialize, this setter only fills the UI; it does not commit
                // back to the field.
                SelectedDataSource = normalField.FieldSetableOptions.ValueSource.DataSource ?? string.Empty;
                break;

            case ValueSourceType.Constant:
                string? constant = normalField.FieldSetableOptions.ValueSource.Constant;
                // Derived editors decide whether a stored constant is a plain constant or a form
                // value; the default treats every constant as Constant. Only the loader for the
                // chosen mode runs, and none runs if an override returns None or DataSource.
                SelectedMode = GetInitialModeForConstant(constant);

                if (SelectedMode == NormalFieldValueSourceMode.FormValue)
                {
                    LoadFormValueFromField(constant);
                }
                else if (SelectedMode == NormalFieldValueSourceMode.Constant)
                {
                    LoadConstantFromField(constant);
                }
                break;

            case ValueSourceType.None:
                SelectedMode = NormalFieldValueSourceMode.None;
                break;

            default:
                // Any ValueSourceType other than these three makes loading fail.
                throw new UnkownValueSourceTypeException();
        }

        // Raised again unconditionally because SelectedMode raises these only when its value
        // changes. A load that keeps the current mode still refreshes the bindings.
        RaiseModePropertiesChanged();
    }

    /// <summary>
    /// The only hook with a default body: clearing the constant writes null into
    /// ValueSource.Constant.
    /// </summary>
    protected virtual void ClearConstantSelection()
    {
        CommitConstant(null);
    }

    protected virtual void ClearFormValueSelection()
    {
    }

    protected virtual void CommitCurrentConstant()
    {
    }

    protected virtual void CommitCurrentFormValue()
    {
    }

    protected virtual NormalFieldValueSourceMode GetInitialModeForConstant(string? constant)
    {
        return NormalFieldValueSourceMode.Constant;
    }

    protected virtual void LoadConstantFromField(string? constant)
    {
    }

    protected virtual void LoadFormValueFromField(string? constant)
    {
    }

    protected virtual void PrepareConstantSelection()
    {
    }

    protected virtual void PrepareFormValueSelection()
    {
    }

    private void CommitDataSource(string? value)
    {
        // Empty or whitespace headers are stored as null. For example, "  " becomes null, while
        // "Name" is kept.
        normalField.FieldSetableOptions.ValueSource.DataSource =
            string.IsNullOrWhiteSpace(value) ? null : value;

        MarkChanged();
    }

    private void RaiseModePropertiesChanged()
    {
        OnPropertyChanged(nameof(IsNoneSelected));
        OnPropertyChanged(nameof(IsDataSourceSelected));
        OnPropertyChanged(nameof(IsConstantSelected));
        OnPropertyChanged(nameof(IsFormValueSelected));
        OnPropertyChanged(nameof(IsDataSourceEnabled));
        OnPropertyChanged(nameof(IsConstantEnabled));
        OnPropertyChanged(nameof(IsFormValueEnabled));
    }

    private void SelectMode(NormalFieldValueSourceMode mode)
    {
        // The mode is set first, so the SelectedDataSource = string.Empty assignments below do not
        // commit through its setter, because the mode is no longer DataSource. Each case therefore
        // calls CommitDataSource itself.
        SelectedMode = mode;

        switch (mode)
        {
            // None clears the derived constant and form-value state first, then writes null for
            // both the data source and the constant.
            case NormalFieldValueSourceMode.None:
                SelectedDataSource = string.Empty;
                ClearConstantSelection();
                ClearFormValueSelection();
                CommitDataSource(null);
                CommitConstant(null);
                break;

            // Commits the header still held in SelectedDataSource. Every other mode clears it, so
            // switching from DataSource "Name" to Constant and back gives an empty header, which
            // CommitDataSource stores as null until a header is picked again.
            case NormalFieldValueSourceMode.DataSource:
                ClearConstantSelection();
                ClearFormValueSelection();
                CommitConstant(null);
                CommitDataSource(SelectedDataSource);
                break;

            case NormalFieldValueSourceMode.Constant:
                SelectedDataSource = string.Empty;
                ClearFormValueSelection();
                CommitDataSource(null);
                PrepareConstantSelection();
                CommitCurrentConstant();
                break;

            // Mirrors the Constant case with the form-value hooks, clearing the constant selection
            // instead of the form-value one.
            case NormalFieldValueSourceMode.FormValue:
                SelectedDataSource = string.Empty;
                ClearConstantSelection();
                CommitDataSource(null);
                PrepareFormValueSelection();
                CommitCurrentFormValue();
                break;

            default:
                // Reached only for a mode value outside the four named ones.
                throw new UnkownValueSourceTypeException();
        }
    }
}
