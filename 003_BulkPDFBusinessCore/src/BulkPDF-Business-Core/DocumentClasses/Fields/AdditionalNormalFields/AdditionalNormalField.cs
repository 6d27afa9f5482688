using BulkPDF_Business_Core.Configuration;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields.AdditionalNormalFields;

public class AdditionalNormalField : SpecialField
{
    private TextBoxField normalFieldImposter = new();

    public AdditionalNormalField()
    {
        FieldSetableOptions = normalFieldImposter.FieldSetableOptions;
    }

    public TextBoxField NormalFieldImposter
    {
        get => normalFieldImposter;
        set
        {
            normalFieldImposter = value;
            FieldSetableOptions = value.FieldSetableOptions;
        }
    }

    public override string FieldType => "Additional text field";

    public override bool ShouldSerializeFieldSetableOptions() => false;

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
        => throw new NotImplementedException();
}
