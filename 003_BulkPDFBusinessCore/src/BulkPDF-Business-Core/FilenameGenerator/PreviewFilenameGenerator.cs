/*
 * Gives every row the same name: the file-name part of the base preview path. A path ending in
 * preview.pdf yields preview.pdf whatever row is passed.
 */
using BulkPDF_Business_Core.Configuration;

namespace BulkPDF_Business_Core.FilenameGenerator;

public sealed class PreviewFilenameGenerator : BaseFilenameGenerator
{
    private readonly string basePreviewFilePath;

    public PreviewFilenameGenerator(string basePreviewFilePath)
    {
        this.basePreviewFilePath = basePreviewFilePath;
    }

    public string GetFilename(int previewRowID) => Path.GetFileName(basePreviewFilePath);

    public override string GetFilename(Configuration20211011 configuration, int rowIndex) => GetFilename(rowIndex);
}
