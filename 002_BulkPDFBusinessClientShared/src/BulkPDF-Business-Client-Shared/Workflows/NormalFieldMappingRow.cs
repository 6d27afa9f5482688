/*
 * Wraps one field as an editable mapping row. The four observable properties mirror the field's
 * value-source settings and write protection, and their change handlers write edits straight back
 * to the field, turning an empty string into null. The other properties read from the field on
 * each access. RefreshFromField copies the field into the properties and raises change notices for
 * the derived values, including ones whose handlers raise nothing.
 */
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed partial class NormalFieldMappingRow : ObservableObject
{
    private readonly NormalField field;

    [ObservableProperty]
    private string constant;

    [ObservableProperty]
    private string dataSource;

    [ObservableProperty]
    private string dateTimeFormatString;

    [ObservableProperty]
    private bool writeProtection;

    public NormalFieldMappingRow(NormalField field)
    {
        this.field = field;
        // Setting the properties here runs the change handlers, which write back to the field; a
        // null in the field shows as an empty string and is stored back as null, so the value does
        // not change.
        RefreshFromField();
    }

    public NormalField Field => @field;

    public string CurrentValue => @field.CurrentValue;

    public bool ErrorOccured => @field.ErrorOccured;

    public string FieldType => @field.FieldType;

    public bool HasBeenEdited => @field.HasBeenEdited;

    public string Name => @field.Name;

    public string Preview => @field.Preview;

    public string SourceKind => @field.FieldSetableOptions.ValueSource.GetFieldValueSourceType().ToString();

    public void RefreshFromField()
    {
        DataSource = field.FieldSetableOptions.ValueSource.DataSource ?? string.Empty;
        Constant = field.FieldSetableOptions.ValueSource.Constant ?? string.Empty;
        DateTimeFormatString = field.FieldSetableOptions.ValueSource.DateTimeFormatString ?? string.Empty;
        WriteProtection = field.FieldSetableOptions.WriteProtection;
        OnPropertyChanged(nameof(ErrorOccured));
        OnPropertyChanged(nameof(HasBeenEdited));
        OnPropertyChanged(nameof(Preview));
        OnPropertyChanged(nameof(SourceKind));
    }

    partial void OnConstantChanged(string value)
    {
        // Clearing the text stores null, removing the constant. The source kind, edited flag and
        // preview are read from the field, so they are raised again after the write.
        field.FieldSetableOptions.ValueSource.Constant = string.IsNullOrEmpty(value) ? null : value;
        OnPropertyChanged(nameof(SourceKind));
        OnPropertyChanged(nameof(HasBeenEdited));
        OnPropertyChanged(nameof(Preview));
    }

    partial void OnDataSourceChanged(string value)
    {
        field.FieldSetableOptions.ValueSource.DataSource = string.IsNullOrEmpty(value) ? null : value;
        OnPropertyChanged(nameof(SourceKind));
        OnPropertyChanged(nameof(HasBeenEdited));
        OnPropertyChanged(nameof(Preview));
    }

    partial void OnDateTimeFormatStringChanged(string value)
    {
        // Unlike the constant and data source handlers, this one only writes through and raises no
        // notices for derived properties.
        field.FieldSetableOptions.ValueSource.DateTimeFormatString = string.IsNullOrEmpty(value) ? null : value;
    }

    partial void OnWriteProtectionChanged(bool value)
    {
        field.FieldSetableOptions.WriteProtection = value;
    }
}
