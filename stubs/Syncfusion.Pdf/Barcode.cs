// Stand-in for the Syncfusion.Pdf.Barcode types the first commit names (Syncfusion is a paid package that cannot be had here).
// Only the settings are kept: the core draws the barcodes through ZXing.Net and PDFsharp.
namespace Syncfusion.Pdf.Barcode;

public class PdfBarcodeQuietZones
{
    public float All { get; set; }
}

public enum PdfErrorCorrectionLevel
{
    Low,
    Medium,
    Quartile,
    High
}

public enum Pdf417ErrorCorrectionLevel
{
    Auto,
    Level0,
    Level1,
    Level2,
    Level3,
    Level4,
    Level5,
    Level6,
    Level7,
    Level8
}

public enum InputMode
{
    NumericMode,
    AlphaNumericMode,
    BinaryMode
}
