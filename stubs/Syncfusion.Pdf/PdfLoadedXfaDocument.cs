// Stand-in for Syncfusion.Pdf.Xfa.PdfLoadedXfaDocument (Syncfusion is a paid package that cannot be had here).
// Flattening drops the XFA form and makes the AcroForm fields read-only, through PDFsharp.
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Interactive;

namespace Syncfusion.Pdf.Xfa;

public class PdfLoadedXfaDocument
{
    private readonly PdfDocument document;

    public PdfLoadedXfaDocument(Stream file)
        : this(file, null)
    {
    }

    public PdfLoadedXfaDocument(Stream file, string password)
    {
        document = PdfReader.Open(file, password, PdfDocumentOpenMode.Modify);
    }

    public bool Flatten { get; set; }

    public void Save(Stream stream)
    {
        if (Flatten && document.Internals.Catalog.Elements.ContainsKey("/AcroForm"))
            PdfForm.FlattenFields(document.AcroForm);
        document.Save(stream, false);
    }

    public void Close() => document.Dispose();
}
