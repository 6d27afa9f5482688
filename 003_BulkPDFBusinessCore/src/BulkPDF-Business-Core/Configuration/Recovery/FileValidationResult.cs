/*
 * Carries the outcome of validating one candidate file. Failure blocks its use, while the three
 * missing lists are warnings that RemoveMissingElements can act on. A valid result can still have
 * warnings, and only PDF checks fill Password and PdfSourceType.
 */
namespace BulkPDF_Business_Core.Configuration.Recovery;

public enum FileValidationFailure
{
    None,
    FileNotFound,
    Unreadable,
    PdfPasswordRequired
}

public sealed class FileValidationResult
{
    public bool IsValid => Failure == FileValidationFailure.None;

    public bool HasWarnings => MissingTables.Count > 0 || MissingColumns.Count > 0 || MissingPdfFields.Count > 0;

    public FileValidationFailure Failure { get; init; }

    public Exception? Exception { get; init; }

    public string? PdfSourceType { get; init; }

    public string? Password { get; init; }

    public IReadOnlyList<string> MissingTables { get; init; } = [];

    public IReadOnlyList<string> MissingColumns { get; init; } = [];

    public IReadOnlyList<string> MissingPdfFields { get; init; } = [];
}
