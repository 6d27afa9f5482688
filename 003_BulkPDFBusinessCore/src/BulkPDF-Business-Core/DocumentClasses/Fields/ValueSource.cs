/*
 * Resolves a field's value for one row from a data-source column or a constant, or yields empty
 * when neither is set, and optionally reformats values that parse as dates.
 */
using System.Globalization;
using BulkPDF_Business_Core.Configuration;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public enum ValueSourceType
{
    None,
    DataSource,
    Constant
}

public sealed class ValueSource
{
    public string? DataSource { get; set; }

    public string? Constant { get; set; }

    public string? DateTimeFormatString { get; set; }

    public ValueSourceType GetFieldValueSourceType()
    {
        // A non-empty column wins over a constant; an empty column name counts as unset, but an
        // empty constant still counts as Constant.
        if (!string.IsNullOrEmpty(DataSource))
            return ValueSourceType.DataSource;
        return Constant != null ? ValueSourceType.Constant : ValueSourceType.None;
    }

    public string GetValue(Configuration20211011 configuration, int rowIndex)
    {
        var value = GetFieldValueSourceType() switch
        {
            ValueSourceType.DataSource => configuration.DataSource.GetValue(configuration.SelectedTableName, DataSource, rowIndex),
            ValueSourceType.Constant => Constant,
            _ => string.Empty
        };

        // Reformats only values that parse as dates in the current culture; others are returned
        // unchanged. Example: "2021-10-11" with "dd.MM.yyyy" gives "11.10.2021".
        if (!string.IsNullOrEmpty(DateTimeFormatString) && DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dateTime))
            return dateTime.ToString(DateTimeFormatString, CultureInfo.CurrentCulture);
        return value ?? string.Empty;
    }
}
