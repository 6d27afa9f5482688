/*
 * Holds one previewed output: the row id, the generated filename and the full output path.
 */
namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed class FilenamePreviewRow
{
    public int RowId { get; init; }
    public string Filename { get; init; } = string.Empty;
    public string OutputFilePath { get; init; } = string.Empty;
}
