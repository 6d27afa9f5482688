/*
 * Base of all fields: holds the user-settable options and decides whether a row's value is usable.
 * A field without a value source always passes; otherwise the subclass's IsValueUseable judges the
 * resolved string.
 */
using BulkPDF_Business_Core.Configuration;
using Newtonsoft.Json;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public sealed class FieldSetableOptions
{
    public ValueSource ValueSource { get; set; } = new();

    public bool WriteProtection { get; set; }

    public CustomFont? CustomFont { get; set; }

    public BulkPdfColor? CustomFontColor { get; set; }

    public TextAlignment? TextAlignment { get; set; }
}

public abstract class Field
{
    public FieldSetableOptions FieldSetableOptions { get; set; } = new();

    /// <summary>
    /// Set by PDFSourceAcroforms.Fill when writing this field fails; not serialized.
    /// </summary>
    [JsonIgnore]
    public bool ErrorOccured { get; set; }

    [JsonIgnore]
    public abstract string FieldType { get; }

    public virtual bool IsTheNewValueUseableCheck(Configuration20211011 configuration, int rowIndex)
    {
        if (FieldSetableOptions.ValueSource.GetFieldValueSourceType() == ValueSourceType.None)
            return true;
        return IsValueUseable(FieldSetableOptions.ValueSource.GetValue(configuration, rowIndex));
    }

    /// <summary>
    /// Newtonsoft.Json calls this by naming convention to decide whether FieldSetableOptions is
    /// written.
    /// </summary>
    public virtual bool ShouldSerializeFieldSetableOptions() => true;

    protected virtual bool IsValueUseable(string value) => true;
}
