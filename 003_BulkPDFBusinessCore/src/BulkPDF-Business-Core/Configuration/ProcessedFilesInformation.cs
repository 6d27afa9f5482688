/*
 * Records the outcome for one row: its ID, the file produced, whether it succeeded and a message.
 */
namespace BulkPDF_Business_Core.Configuration;

public sealed class ProcessedFilesInformation
{
    public int RowID { get; set; }

    public string File { get; set; } = string.Empty;

    public bool Succeed { get; set; }

    public string Message { get; set; } = string.Empty;
}
