/*
 * Describes the outcome of a best-effort load. Each issue says whether a JSON element was dropped
 * or repaired, gives its path and, for field entries, the field's name.
 */
namespace BulkPDF_Business_Core.Configuration.Recovery;

public enum ConfigurationLoadIssueKind
{
    Skipped,
    Repaired
}

public sealed class ConfigurationLoadIssue
{
    public ConfigurationLoadIssueKind Kind { get; init; }

    public string Path { get; init; } = string.Empty;

    public string? FieldName { get; init; }
}

public sealed class ConfigurationBestEffortLoadResult
{
    public Configuration20211011 Configuration { get; init; } = null!;

    public IReadOnlyList<ConfigurationLoadIssue> Issues { get; init; } = [];
}
