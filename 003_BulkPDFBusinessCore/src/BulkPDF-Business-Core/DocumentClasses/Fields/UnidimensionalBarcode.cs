using BulkPDF_Business_Core.Configuration;
using PdfSharp.Pdf;
using Syncfusion.Pdf.Barcode;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public class UnidimensionalBarcode : SpecialField
{
    public float BarHeight { get; set; } = 40;

    public float NarrowBarWidth { get; set; } = 1;

    public PdfBarcodeQuietZones QuietZone { get; set; } = new();

    public override string FieldType => "Code 39 barcode";

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
        => throw new NotImplementedException();
}
