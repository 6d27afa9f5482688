// Stand-in for Syncfusion.Pdf.Parsing.PdfLoadedDocument (Syncfusion is a paid package that cannot be had here).
// Opens, measures, flattens and saves the PDF through PDFsharp.
using System.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Interactive;

namespace Syncfusion.Pdf.Parsing;

public class PdfLoadedDocument : IDisposable
{
    private readonly PdfDocument document;

    public PdfLoadedDocument(byte[] file)
        : this(file, null)
    {
    }

    public PdfLoadedDocument(byte[] file, string password)
    {
        document = PdfReader.Open(new MemoryStream(file), password, PdfDocumentOpenMode.Modify);
        Pages = document.Pages.Cast<PdfPage>().Select(page => new PdfLoadedPage(new SizeF((float)page.Width.Point, (float)page.Height.Point))).ToList();
        Form = document.Internals.Catalog.Elements.ContainsKey("/AcroForm") ? new PdfForm(document.AcroForm) : null;
    }

    public IReadOnlyList<PdfLoadedPage> Pages { get; }

    public PdfForm Form { get; }

    public void Save(Stream stream)
    {
        // Flattening here only marks fields read-only and drops the XFA entry, whereas Syncfusion
        // flattens fields into page content and removes them.
        if (Form?.Flatten == true)
            PdfForm.FlattenFields(document.AcroForm);
        document.Save(stream, false);
    }

    public void Dispose() => document.Dispose();
}

public class PdfLoadedPage(SizeF size)
{
    public SizeF Size { get; } = size;
}
