// Stand-in for Syncfusion.Windows.PdfViewer (Syncfusion's WPF viewer and renderer are paid packages that cannot be had here).
// The viewer renders nothing: saving writes the loaded PDF without its XFA form, so its AcroForm fields remain.
// The renderer returns a blank page image of the requested size.
using System.Drawing;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Windows.PdfViewer;

public class PdfViewerControl
{
    private string loadedFilePath;

    public void Load(string filePath) => loadedFilePath = filePath;

    public void Save(string filePath)
    {
        using var document = PdfReader.Open(loadedFilePath, PdfDocumentOpenMode.Modify);
        if (document.Internals.Catalog.Elements.ContainsKey("/AcroForm"))
            document.AcroForm.Elements.Remove("/XFA");
        document.Save(filePath);
    }

    public void Unload() => loadedFilePath = null;
}

public class ImageExportSettings
{
    public bool KeepAspectRatio { get; set; }

    public SizeF CustomSize { get; set; }
}

public static class PdfLoadedDocumentExtensions
{
    public static Bitmap ExportAsImage(this PdfLoadedDocument document, int pageIndex, ImageExportSettings settings)
    {
        var size = settings.CustomSize.IsEmpty ? document.Pages[pageIndex].Size : settings.CustomSize;
        var bitmap = new Bitmap((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        using var graphics = Graphics.FromImage(bitmap);
        graphics.Clear(Color.White);
        return bitmap;
    }
}
