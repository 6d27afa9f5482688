/*
 * Draws 2D barcodes (QR and PDF417) on a PDF page as filled rectangles. Subclasses supply Encode,
 * which returns a module matrix with no margin. The base class uses Encode both to validate a
 * value and to draw it. For drawing, it picks a module size that fits inside Size minus the quiet
 * zone, paints a white background, then fills the black runs row by row.
 */
using System.Drawing;
using BulkPDF_Business_Core.Configuration;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Syncfusion.Pdf.Barcode;
using ZXing;
using ZXing.Common;
using ZXing.PDF417;
using ZXing.QrCode;
using QrErrorCorrectionLevel = ZXing.QrCode.Internal.ErrorCorrectionLevel;
using ZXingPdf417ErrorCorrectionLevel = ZXing.PDF417.Internal.PDF417ErrorCorrectionLevel;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public abstract class BidimensionalBarcode : SpecialField, ISizeProperty
{
    public SizeF Size { get; set; } = new(100, 100);

    public PdfBarcodeQuietZones QuietZone { get; set; } = new();

    public float XDimension { get; set; } = 2;

    /// <summary>
    /// Encodes and discards the result; only WriterException and ArgumentException count as
    /// unusable, and other exceptions propagate.
    /// </summary>
    protected override bool IsValueUseable(string value)
    {
        try
        {
            Encode(value);
            return true;
        }
        catch (Exception ex) when (ex is WriterException or ArgumentException)
        {
            return false;
        }
    }

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
    {
        if (ValueSource.GetFieldValueSourceType() == ValueSourceType.None)
            return;
        var modules = Encode(ValueSource.GetValue(configuration, rowIndex));
        var quietZone = QuietZone.All;
        // Module size is the smaller of XDimension and the size that fits. Example: Size 100×100,
        // quiet zone 2, 21×21 code gives 96/21 ≈ 4.57, so XDimension 2 wins.
        var moduleSize = Math.Min(XDimension, Math.Min((Size.Width - 2 * quietZone) / modules.Width, (Size.Height - 2 * quietZone) / modules.Height));
        var left = Position.X + quietZone;
        var top = Position.Y + quietZone;
        using var graphics = SpecialFieldPage.OpenGraphics(document, this);
        // The white area covers the drawn code plus quiet zone, not the whole Size.
        graphics.DrawRectangle(XBrushes.White, Position.X, Position.Y, modules.Width * moduleSize + 2 * quietZone, modules.Height * moduleSize + 2 * quietZone);
        for (var y = 0; y < modules.Height; y++)
        {
            for (var x = 0; x < modules.Width; x++)
            {
                if (!modules[x, y])
                    continue;
                // Adjacent dark modules in a row are merged into one rectangle; x is left at the
                // run's last module so the outer loop continues after it.
                var start = x;
                while (x + 1 < modules.Width && modules[x + 1, y])
                    x++;
                graphics.DrawRectangle(XBrushes.Black, left + start * moduleSize, top + y * moduleSize, (x - start + 1) * moduleSize, moduleSize);
            }
        }
    }

    internal abstract BitMatrix Encode(string value);
}

public class QRBarcode : BidimensionalBarcode
{
    private const string AlphaNumericCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ $%*+-./:";

    public PdfErrorCorrectionLevel ErrorCorrectionLevel { get; set; } = PdfErrorCorrectionLevel.Medium;

    public InputMode InputMode { get; set; } = InputMode.BinaryMode;

    public override string FieldType => "QR code";

    internal override BitMatrix Encode(string value)
    {
        // Numeric mode accepts only ASCII digits and alphanumeric mode only the 45 listed
        // characters; the ArgumentException makes IsValueUseable return false.
        if (InputMode == InputMode.NumericMode && !value.All(char.IsAsciiDigit)
            || InputMode == InputMode.AlphaNumericMode && !value.All(AlphaNumericCharacters.Contains))
            throw new ArgumentException($"'{value}' cannot be encoded in {InputMode}.", nameof(value));
        // Medium and any unlisted value map to level M.
        var errorCorrectionLevel = ErrorCorrectionLevel switch
        {
            PdfErrorCorrectionLevel.Low => QrErrorCorrectionLevel.L,
            PdfErrorCorrectionLevel.Quartile => QrErrorCorrectionLevel.Q,
            PdfErrorCorrectionLevel.High => QrErrorCorrectionLevel.H,
            _ => QrErrorCorrectionLevel.M
        };
        // Width and height 0 with no margin ask for the bare module matrix; the quiet zone is
        // drawn by ApplyToDocument instead.
        return new QRCodeWriter().encode(value, BarcodeFormat.QR_CODE, 0, 0, new Dictionary<EncodeHintType, object>
        {
            [EncodeHintType.MARGIN] = 0,
            [EncodeHintType.ERROR_CORRECTION] = errorCorrectionLevel
        });
    }
}

public class Pdf417 : BidimensionalBarcode
{
    public Pdf417ErrorCorrectionLevel ErrorCorrectionLevel { get; set; } = Pdf417ErrorCorrectionLevel.Auto;

    public override string FieldType => "PDF417";

    internal override BitMatrix Encode(string value)
    {
        // Non-auto levels map by their distance from Level0, so Level3 becomes ZXing level value
        // 3.
        var errorCorrectionLevel = ErrorCorrectionLevel == Pdf417ErrorCorrectionLevel.Auto
            ? ZXingPdf417ErrorCorrectionLevel.AUTO
            : (ZXingPdf417ErrorCorrectionLevel)(ErrorCorrectionLevel - Pdf417ErrorCorrectionLevel.Level0);
        return new PDF417Writer().encode(value, BarcodeFormat.PDF_417, 0, 0, new Dictionary<EncodeHintType, object>
        {
            [EncodeHintType.MARGIN] = 0,
            [EncodeHintType.ERROR_CORRECTION] = errorCorrectionLevel
        });
    }
}
