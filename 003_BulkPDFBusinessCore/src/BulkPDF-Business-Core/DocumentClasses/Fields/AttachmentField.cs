/*
 * Embeds the file named by the row's value into the output PDF under its file name; a value counts
 * as usable only when that path exists.
 */
using BulkPDF_Business_Core.Configuration;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public class AttachmentField : SpecialField
{
    public override string FieldType => "Attachment";

    protected override bool IsValueUseable(string value) => File.Exists(value);

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
    {
        // Without a value source nothing is embedded.
        if (ValueSource.GetFieldValueSourceType() == ValueSourceType.None)
            return;
        var filePath = ValueSource.GetValue(configuration, rowIndex);
        document.AddEmbeddedFile(Path.GetFileName(filePath), filePath);
    }
}
