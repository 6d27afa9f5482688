/*
 * Wraps a SpecialField as one row of a mapping grid. The read-only properties pass the field's
 * values through, and three editable strings mirror its ValueSource. Each edit writes straight
 * back into the ValueSource, turning empty text into null. RefreshFromField pulls the current
 * values back in and re-raises change notifications for the computed columns.
 */
using BulkPDF_Business_Core.DocumentClasses.Fields;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed partial class SpecialFieldMappingRow : ObservableObject
{
    private readonly SpecialField field;

    public SpecialFieldMappingRow(SpecialField field)
    {
        this.field = field;
        // The assignments in RefreshFromField fire the change hooks below for any non-empty value,
        // which write that same value back into the ValueSource.
        RefreshFromField();
    }

    public string Description => this.field.Description;

    public bool ErrorOccured => this.field.ErrorOccured;

    public SpecialField Field => this.field;

    public string FieldType => this.field.FieldType;

    public int PageNumber => this.field.PageNumber;

    /// <summary>
    /// The "0.##" format keeps at most two decimals, so X=12.5 and Y=3 show as "12.5, 3".
    /// </summary>
    public string Position => $"{this.field.Position.X:0.##}, {this.field.Position.Y:0.##}";

    public string SourceKind => this.field.ValueSource.GetFieldValueSourceType().ToString();

    [ObservableProperty]
    private string constant = string.Empty;

    [ObservableProperty]
    private string dataSource = string.Empty;

    [ObservableProperty]
    private string dateTimeFormatString = string.Empty;

    public void RefreshFromField()
    {
        // Null becomes empty so bound text never sees null. Assigning a value equal to the current
        // one raises nothing, so the write-back hooks run only for values that differ.
        DataSource = field.ValueSource.DataSource ?? string.Empty;
        Constant = field.ValueSource.Constant ?? string.Empty;
        DateTimeFormatString = field.ValueSource.DateTimeFormatString ?? string.Empty;
        OnPropertyChanged(nameof(Description));
        OnPropertyChanged(nameof(ErrorOccured));
        OnPropertyChanged(nameof(PageNumber));
        OnPropertyChanged(nameof(Position));
        OnPropertyChanged(nameof(SourceKind));
    }

    partial void OnConstantChanged(string value)
    {
        // A cleared box is stored as null, not as an empty string. SourceKind is computed from the
        // ValueSource, so it is re-raised after the change.
        field.ValueSource.Constant = string.IsNullOrEmpty(value) ? null : value;
        OnPropertyChanged(nameof(SourceKind));
    }

    partial void OnDataSourceChanged(string value)
    {
        field.ValueSource.DataSource = string.IsNullOrEmpty(value) ? null : value;
        OnPropertyChanged(nameof(SourceKind));
    }

    partial void OnDateTimeFormatStringChanged(string value)
    {
        // Unlike the other two hooks, this one does not re-raise SourceKind.
        field.ValueSource.DateTimeFormatString = string.IsNullOrEmpty(value) ? null : value;
    }
}
