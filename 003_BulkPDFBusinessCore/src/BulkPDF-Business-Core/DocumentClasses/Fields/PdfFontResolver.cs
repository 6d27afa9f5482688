using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

internal sealed class PdfFontResolver : IFontResolver
{
    private static readonly FailsafeFontResolver BundledFonts = new();

    public static void EnsureRegistered()
    {
        lock (BundledFonts)
            GlobalFontSettings.FontResolver ??= new PdfFontResolver();
    }

    public static XFont GetFont(CustomFont? font, double defaultSize = 10)
    {
        EnsureRegistered();
        return font != null && File.Exists(font.Path) ? new XFont(font.Path, font.Size) : new XFont("Segoe WP", font?.Size ?? defaultSize);
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
        => File.Exists(familyName) ? new FontResolverInfo(familyName) : BundledFonts.ResolveTypeface(familyName, isBold, isItalic);

    public byte[]? GetFont(string faceName)
        => File.Exists(faceName) ? File.ReadAllBytes(faceName) : BundledFonts.GetFont(faceName);
}
