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

    public bool IsPdf => Kind == ConfigurationFileKind.Pdf;

    public IReadOnlyList<string> Patterns => throw new NotImplementedException();

    public bool SupportsMissingElementRemoval => throw new NotImplementedException();

    public bool SupportsPdfPassword => throw new NotImplementedException();
}
