/*
 * Immutable ARGB color with value equality. FromRgb makes it opaque, and ToString gives
 * "#AARRGGBB", so FromRgb(255, 0, 0) gives "#FFFF0000".
 */
namespace BulkPDF_Business_Core.DocumentClasses;

public sealed record BulkPdfColor(byte A, byte R, byte G, byte B)
{
    public static BulkPdfColor FromRgb(byte r, byte g, byte b) => new(255, r, g, b);

    public static BulkPdfColor FromArgb(byte a, byte r, byte g, byte b) => new(a, r, g, b);

    public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
}
