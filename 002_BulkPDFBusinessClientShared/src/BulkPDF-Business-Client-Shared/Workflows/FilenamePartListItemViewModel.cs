/*
 * Wraps a FilenamePart for list display, exposing its data, identifier, preview and type as
 * read-only properties that read through to the wrapped part.
 */
using BulkPDF_Business_Core.FilenameGenerator;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed class FilenamePartListItemViewModel
{
    public FilenamePartListItemViewModel(FilenamePart filenamePart)
    {
        FilenamePart = filenamePart;
    }

    public FilenamePart FilenamePart { get; }
    public string Data => FilenamePart.Data;
    public int Identifier => FilenamePart.Identifer;
    public string Preview => FilenamePart.Preview;
    public string Type => FilenamePart.Type;
}
