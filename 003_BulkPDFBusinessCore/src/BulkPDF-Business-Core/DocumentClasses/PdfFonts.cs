/*
 * Resolves fonts for PDFsharp: names that are existing file paths are loaded from disk, and all
 * others go to PDFsharp's failsafe resolver.
 */
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace BulkPDF_Business_Core.DocumentClasses;

internal sealed class PdfFonts : IFontResolver
{
    private static readonly FailsafeFontResolver DefaultFontResolver = new();

    static PdfFonts()
    {
        // Installs this resolver the first time the class is used, and only if no resolver is set
        // yet.
        GlobalFontSettings.FontResolver ??= new PdfFonts();
    }

    public static XFont Get(CustomFont? customFont, double defaultSize)
        => new(customFont != null && File.Exists(customFont.Path) ? customFont.Path : "Segoe WP", customFont?.Size ?? defaultSize,
            XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));

    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
        => File.Exists(familyName) ? new FontResolverInfo(familyName) : DefaultFontResolver.ResolveTypeface(familyName, isBold, isItalic);

    public byte[]? GetFont(string faceName)
        => File.Exists(faceName) ? File.ReadAllBytes(faceName) : DefaultFontResolver.GetFont(faceName);
}
