using System.Drawing;
using BulkPDF_Business_Core.Configuration;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public class ImageField : SpecialField, ISizeProperty
{
    public SizeF Size { get; set; } = new(100, 100);

    public override string FieldType => "Image";

    protected override bool IsValueUseable(string value) => File.Exists(value);

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
        => throw new NotImplementedException();
}
