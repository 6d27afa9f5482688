using Newtonsoft.Json;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public abstract class NormalField : Field
{
    public string Name { get; set; } = string.Empty;

    public string CurrentValue { get; set; } = string.Empty;

    [JsonIgnore]
    public bool HasBeenEdited => FieldSetableOptions.ValueSource.GetFieldValueSourceType() != ValueSourceType.None;

    [JsonIgnore]
    public string Preview => FieldSetableOptions.ValueSource.GetFieldValueSourceType() switch
    {
        ValueSourceType.DataSource => "[" + FieldSetableOptions.ValueSource.DataSource + "]",
        ValueSourceType.Constant => FieldSetableOptions.ValueSource.Constant,
        _ => CurrentValue
    };
}

public class TextBoxField : NormalField
{
    public override string FieldType => "Text box";
}

public class CheckBoxField : NormalField
{
    public override string FieldType => "Check box";

    protected override bool IsValueUseable(string value) => bool.TryParse(value, out _);
}

public class RadioButtonField : NormalField
{
    public List<string> Options { get; set; } = [];

    public override string FieldType => "Radio button";

    protected override bool IsValueUseable(string value) => Options.Contains(value);
}

public abstract class ListComboBoxField : NormalField
{
    public List<string> GivenDefaultValues { get; set; } = [];
}

public class ListBoxField : ListComboBoxField
{
    public override string FieldType => "List box";

    protected override bool IsValueUseable(string value) => GivenDefaultValues.Contains(value);
}

public class ComboBoxField : ListComboBoxField
{
    public override string FieldType => "Combo box";
}

public class SignatureField : NormalField
{
    public string? SignaturFilePath { get; set; }

    public string? SignaturPassword { get; set; }

    public override string FieldType => "Signature";

    internal void ApplyToDocument(PdfDocument document) => throw new NotImplementedException();
}
