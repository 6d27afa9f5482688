using System.Drawing;
using BulkPDF_Business_Core.Configuration;
using Newtonsoft.Json;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public class HyperlinkField : SpecialField, ISizeProperty
{
    public SizeF Size { get; set; } = new(150, 20);

    public ValueSource TextValueSource { get; set; } = new();

    [JsonIgnore]
    public ValueSource UrlValueSource => ValueSource;

    public override string FieldType => "Hyperlink";

    protected override bool IsValueUseable(string value) => Uri.TryCreate(value, UriKind.Absolute, out _);

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
        => throw new NotImplementedException();
}
