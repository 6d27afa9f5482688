/*
 * Builds a file name by joining every part's value for the row, replacing each invalid file-name
 * character with _ and appending .pdf. The default parts give BulkPDF_3.pdf for row 3, and a
 * column value a/b becomes a_b.
 */
using BulkPDF_Business_Core.Configuration;

namespace BulkPDF_Business_Core.FilenameGenerator;

public sealed class PartsFilenameGenerator : BaseFilenameGenerator
{
    public List<FilenamePart> Parts { get; set; } =
    [
        new() { Identifer = 1, PartType = FilenamePartType.Text, Data = "BulkPDF_" },
        new() { Identifer = 2, PartType = FilenamePartType.RowIndex }
    ];

    public override string GetFilename(Configuration20211011 configuration, int rowIndex)
    {
        var name = string.Concat(Parts.Select(x => x.GetValue(configuration, rowIndex)));
        foreach (var invalidCharacter in Path.GetInvalidFileNameChars())
            name = name.Replace(invalidCharacter, '_');
        return name + ".pdf";
    }
}
