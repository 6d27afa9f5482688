/*
 * Draws link text at Position and adds a clickable web link over the same box. The URL comes from
 * the base ValueSource; the visible text comes from TextValueSource and falls back to the URL.
 */
using System.Drawing;
using BulkPDF_Business_Core.Configuration;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public class HyperlinkField : SpecialField, ISizeProperty
{
    public SizeF Size { get; set; } = new(150, 20);

    public ValueSource TextValueSource { get; set; } = new();

    [JsonIgnore]
    public ValueSource UrlValueSource => ValueSource;

    public override string FieldType => "Hyperlink";

    /// <summary>
    /// Only absolute URIs pass, and only the URL source is checked, not the text.
    /// </summary>
    protected override bool IsValueUseable(string value) => Uri.TryCreate(value, UriKind.Absolute, out _);

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
    {
        if (UrlValueSource.GetFieldValueSourceType() == ValueSourceType.None)
            return;
        var url = UrlValueSource.GetValue(configuration, rowIndex);
        var text = TextValueSource.GetFieldValueSourceType() == ValueSourceType.None ? url : TextValueSource.GetValue(configuration, rowIndex);
        var color = FieldSetableOptions.CustomFontColor;
        // Uses the custom font colour with its alpha, otherwise black.
        var brush = color == null ? XBrushes.Black : new XSolidBrush(XColor.FromArgb(color.A, color.R, color.G, color.B));
        using (var graphics = SpecialFieldPage.OpenGraphics(document, this))
            graphics.DrawString(text, PdfFonts.Get(FieldSetableOptions.CustomFont, 10), brush, new XRect(Position.X, Position.Y, Size.Width, Size.Height), XStringFormats.CenterLeft);
        // GetPdfRectangle converts the top-down box to PDF coordinates so the link covers the
        // drawn text area.
        SpecialFieldPage.GetPage(document, this).AddWebLink(SpecialFieldPage.GetPdfRectangle(document, this, Size), url);
    }
}
