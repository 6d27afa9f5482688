/*
 * Base for a source form PDF: path, optional password, field listing and filling of an opened
 * document.
 */
using BulkPDF_Business_Core.DocumentClasses.Fields;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BulkPDF_Business_Core.DocumentClasses;

public abstract class PDFSource
{
    public string SourceFilePath { get; set; } = string.Empty;

    public string? Password { get; set; }

    public abstract bool IsXfa { get; }

    public abstract List<NormalField> GetFields();

    public static bool IsXFADocument(string filePath, string? password)
    {
        // Import mode is enough to read the catalog for XFA.
        using var document = PdfReader.Open(filePath, password, PdfDocumentOpenMode.Import);
        return PDFSourceXFA.GetXfa(document) != null;
    }

    /// <summary>
    /// Each call opens a new document from the file, which the caller must dispose.
    /// </summary>
    internal PdfDocument Open(PdfDocumentOpenMode openMode) => PdfReader.Open(SourceFilePath, Password, openMode);

    internal abstract void Fill(PdfDocument document, IReadOnlyList<(NormalField Field, string Value)> values);
}
