using BulkPDF_Business_Core.Configuration;

namespace BulkPDF_Business_Core.DocumentClasses;

public static partial class DocumentFillerService
{
    public static void FillPDFAndSave(
        Configuration20211011 configuration,
        Action<int, int, string>? progressCallback,
        Func<bool>? shouldCancelCallback,
        Action<int>? numberCallback = null,
        Action<string>? processCallback = null,
        bool askToOpenRemovedStrikeThrough = true,
        Action<ProcessedFilesInformation>? info = null)
        => throw new NotImplementedException();
}
