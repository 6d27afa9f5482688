/*
 * Draws a Code 39 barcode without human-readable text, sized so each narrow bar is NarrowBarWidth
 * wide, over a white background that includes the quiet zone.
 */
using BulkPDF_Business_Core.Configuration;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Drawing.BarCodes;
using PdfSharp.Pdf;
using Syncfusion.Pdf.Barcode;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public class UnidimensionalBarcode : SpecialField
{
    private const string Code39Characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";

    public float BarHeight { get; set; } = 40;

    public float NarrowBarWidth { get; set; } = 1;

    public PdfBarcodeQuietZones QuietZone { get; set; } = new();

    public override string FieldType => "Code 39 barcode";

    /// <summary>
    /// Empty values and lowercase letters fail; only the 43 listed characters pass.
    /// </summary>
    protected override bool IsValueUseable(string value) => value.Length > 0 && value.All(Code39Characters.Contains);

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
    {
        if (ValueSource.GetFieldValueSourceType() == ValueSourceType.None)
            return;
        var value = ValueSource.GetValue(configuration, rowIndex);
        // Unlike the usability check, drawing throws on a bad value instead of skipping it.
        if (!IsValueUseable(value))
            throw new ArgumentException($"'{value}' cannot be encoded in Code 3 of 9.", nameof(value));
        var barcode = new Code3of9Standard(value) { TextLocation = TextLocation.None };
        // Counts narrow-bar widths: each character, including start and stop, has 6 narrow and 3
        // wide elements, plus one narrow gap between characters. Example: "AB" at ratio 2.5 gives
        // 4 × 13.5 + 3 = 57.
        var narrowBars = (value.Length + 2) * (6 + 3 * barcode.WideNarrowRatio) + value.Length + 1;
        barcode.Size = new XSize(narrowBars * NarrowBarWidth, BarHeight);
        var quietZone = QuietZone.All;
        using var graphics = SpecialFieldPage.OpenGraphics(document, this);
        graphics.DrawRectangle(XBrushes.White, Position.X, Position.Y, barcode.Size.Width + 2 * quietZone, BarHeight + 2 * quietZone);
        graphics.DrawBarCode(barcode, XBrushes.Black, new XPoint(Position.X + quietZone, Position.Y + quietZone));
    }
}
