using BulkPDF_Business_Core.Configuration;

namespace BulkPDF_Business_Core.DocumentClasses;

public static partial class DocumentFillerService
{
    public static void FillMailAndSave(
        Configuration20211011 configuration,
        Action<int, int, string>? progressCallback,
        Func<bool>? shouldCancelCallback,
        Action<ProcessedFilesInformation>? info = null)
        => throw new NotImplementedException();
}
