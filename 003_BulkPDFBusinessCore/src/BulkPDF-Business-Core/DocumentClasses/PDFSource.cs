using BulkPDF_Business_Core.DocumentClasses.Fields;

namespace BulkPDF_Business_Core.DocumentClasses;

public abstract class PDFSource
{
    public string SourceFilePath { get; set; } = string.Empty;

    public string? Password { get; set; }

    public abstract bool IsXfa { get; }

    public abstract List<NormalField> GetFields();

    public static bool IsXFADocument(string filePath, string? password)
        => throw new NotImplementedException();
}
