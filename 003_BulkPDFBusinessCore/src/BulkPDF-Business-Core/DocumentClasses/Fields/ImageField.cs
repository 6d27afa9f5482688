/*
 * Draws the image file named by the row's value onto the configured page, stretched to Size at
 * Position.
 */
using System.Drawing;
using BulkPDF_Business_Core.Configuration;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public class ImageField : SpecialField, ISizeProperty
{
    public SizeF Size { get; set; } = new(100, 100);

    public override string FieldType => "Image";

    /// <summary>
    /// Only existence of the file is checked here.
    /// </summary>
    protected override bool IsValueUseable(string value) => File.Exists(value);

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
    {
        if (ValueSource.GetFieldValueSourceType() == ValueSourceType.None)
            return;
        using var image = XImage.FromFile(ValueSource.GetValue(configuration, rowIndex));
        using var graphics = SpecialFieldPage.OpenGraphics(document, this);
        // Width and height are both forced to Size, so the aspect ratio is not kept.
        graphics.DrawImage(image, Position.X, Position.Y, Size.Width, Size.Height);
    }
}
