/*
 * Default platform services for any OS: special folders from .NET, a device ID, and font discovery
 * through PDFsharp. OLE DB and XFA conversion report false, XFA flattening fails and page image
 * export throws. Every member is virtual, so a platform subclass can replace it.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using BulkPDF_Business_Core.DocumentClasses;
using DeviceId;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace BulkPDF_Business_Core.PlatformSpecific;

public class BasicPlatformHelper
{
    public virtual string PlatformName => "CrossPlatform";

    public virtual string ApplicationDataDirectoryPath => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);

    public virtual string FontsDirectoryPath => Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

    public virtual bool IsOleDbSupported => false;

    public virtual bool IsXfaToAcroFormConversionSupported => false;

    public virtual string GetDeviceId()
    {
        Logging.Step();
        // The ID combines machine name, OS version and user name, so changing any of them yields a
        // different device ID.
        return new DeviceIdBuilder()
            .AddMachineName()
            .AddOsVersion()
            .AddUserName()
            .ToString();
    }

    public virtual IReadOnlyList<CustomFont> GetFontsInDirectory(string directoryPath, string compatibleText, CustomFontOriginType originType)
    {
        var fonts = new List<CustomFont>();
        // A blank or missing directory gives an empty list. Each file is tried on its own and a
        // failure is logged and skipped, so non-font files do not stop the scan.
        if (string.IsNullOrWhiteSpace(directoryPath) || !Directory.Exists(directoryPath))
            return fonts;
        foreach (var filePath in Directory.GetFiles(directoryPath))
            StaticHelperCore.TryCatchLogAndIgnore(() => fonts.AddRange(GetFontsFromFile(filePath, compatibleText, originType)));
        return fonts;
    }

    public virtual IReadOnlyList<CustomFont> GetFontsFromFile(string filePath, string compatibleText, CustomFontOriginType originType)
    {
        if (!File.Exists(filePath))
            return [];
        // Makes sure the static constructor of PdfFonts has run before a glyph typeface is built.
        RuntimeHelpers.RunClassConstructor(typeof(PdfFonts).TypeHandle);
        var glyphTypeface = new XGlyphTypeface(XFontSource.CreateFromFile(filePath));
        var font = new XFont(glyphTypeface, 8, null, null);
        // Glyph index 0 means the font has no glyph for that code point. So compatibleText äö on a
        // font lacking ö gives an empty list, while null or empty text accepts every font.
        if ((compatibleText ?? string.Empty).EnumerateRunes().Any(rune => GlyphHelper.GlyphIndexFromCodePoint(rune.Value, font) == 0))
            return [];
        return [new CustomFont(glyphTypeface.DisplayName, filePath, glyphTypeface.FamilyName, 8, originType)];
    }

    public virtual Bitmap ExportPdfPageAsImage(string filePath, int pageIndex, string password = null, float imageScaleFactor = 1)
        => throw new NotSupportedException("Exporting a PDF page as an image is supported on Windows only.");

    public virtual bool TryConvertXfaFileToAcroForm(string inputFilePath, string outputFilePath) => false;

    public virtual bool TryFlattenXfaDocument(byte[] pdfBinary, string password, out byte[] flattenedPdfBinary)
    {
        flattenedPdfBinary = null;
        return false;
    }
}
