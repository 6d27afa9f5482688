/*
 * Describes one piece of an output file name: fixed text, the value in the given row of the
 * data-source column that Data names, or the row index itself. Preview shows placeholders instead,
 * so a column Name previews as [Name] and the row index as [#].
 */
using BulkPDF_Business_Core.Configuration;

namespace BulkPDF_Business_Core.FilenameGenerator;

public enum FilenamePartType
{
    Text,
    DataSource,
    RowIndex
}

public sealed class FilenamePart
{
    public FilenamePartType PartType { get; set; }

    public string Data { get; set; } = string.Empty;

    public int Identifer { get; set; }

    public string Preview => PartType switch
    {
        FilenamePartType.DataSource => "[" + Data + "]",
        FilenamePartType.RowIndex => "[#]",
        _ => Data
    };

    public string Type => PartType.ToString();

    public string GetValue(Configuration20211011 configuration, int rowIndex) => PartType switch
    {
        FilenamePartType.DataSource => configuration.DataSource.GetValue(configuration.SelectedTableName, Data, rowIndex),
        FilenamePartType.RowIndex => rowIndex.ToString(),
        _ => Data
    };
}
