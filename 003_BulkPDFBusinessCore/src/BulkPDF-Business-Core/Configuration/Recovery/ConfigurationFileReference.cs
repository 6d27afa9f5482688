/*
 * Describes one file that a raw configuration points to, either the PDF template or the data
 * source, together with the JSON tree it came from. Its internal members locate the matching node
 * and path property and resolve relative paths.
 */
using Newtonsoft.Json.Linq;

namespace BulkPDF_Business_Core.Configuration.Recovery;

public enum ConfigurationFileKind
{
    Pdf,
    DataSource
}

public sealed class ConfigurationFileReference
{
    public ConfigurationFileKind Kind { get; init; }

    public string StoredPath { get; set; } = string.Empty;

    public string? Password { get; set; }

    public string? PdfSourceType { get; set; }

    public string? DataSourceType { get; init; }

    public bool IsPdf => Kind == ConfigurationFileKind.Pdf;

    /// <summary>
    /// The type name is cut to its last dotted segment before the comma, so "A.B.JSON, Lib" gives
    /// "JSON". A missing or unknown type offers every file.
    /// </summary>
    public IReadOnlyList<string> Patterns => IsPdf
        ? ["*.pdf"]
        : DataSourceType?.Split(',')[0].Split('.')[^1] switch
        {
            "Excel" or "ReversedExcel" => ["*.xlsx", "*.xls"],
            "JSON" => ["*.json"],
            "XML" => ["*.xml"],
            "MSAccess" or "MSAccessQuery" => ["*.accdb", "*.mdb"],
            _ => ["*.*"]
        };

    public bool SupportsMissingElementRemoval => true;

    public bool SupportsPdfPassword => IsPdf;

    internal string BaseDirectory { get; init; } = string.Empty;

    internal JObject Root { get; init; } = new();

    internal JObject Node => (JObject)Root[IsPdf ? "PDFSource" : "DataSource"]!;

    internal string PathProperty => IsPdf ? "SourceFilePath" : "FilePath";

    /// <summary>
    /// Relative paths are joined to the configuration's directory; a rooted path replaces it, as
    /// Path.Combine does.
    /// </summary>
    internal string ResolvePath(string path) => Path.GetFullPath(Path.Combine(BaseDirectory, path));
}
