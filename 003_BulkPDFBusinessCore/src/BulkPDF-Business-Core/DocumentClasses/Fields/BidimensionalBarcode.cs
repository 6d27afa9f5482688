using System.Drawing;
using BulkPDF_Business_Core.Configuration;
using PdfSharp.Pdf;
using Syncfusion.Pdf.Barcode;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public abstract class BidimensionalBarcode : SpecialField, ISizeProperty
{
    public SizeF Size { get; set; } = new(100, 100);

    public PdfBarcodeQuietZones QuietZone { get; set; } = new();

    public float XDimension { get; set; } = 2;

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
        => throw new NotImplementedException();
}

public class QRBarcode : BidimensionalBarcode
{
    public PdfErrorCorrectionLevel ErrorCorrectionLevel { get; set; } = PdfErrorCorrectionLevel.Medium;

    public InputMode InputMode { get; set; } = InputMode.BinaryMode;

    public override string FieldType => "QR code";
}

public class Pdf417 : BidimensionalBarcode
{
    public Pdf417ErrorCorrectionLevel ErrorCorrectionLevel { get; set; } = Pdf417ErrorCorrectionLevel.Auto;

    public override string FieldType => "PDF417";
}
