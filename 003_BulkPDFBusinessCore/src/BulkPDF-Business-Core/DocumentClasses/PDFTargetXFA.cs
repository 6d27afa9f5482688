/*
 * Labels XFA documents by the AcroForm widgets they also carry, delegating to PDFTargetAcroforms.
 */
namespace BulkPDF_Business_Core.DocumentClasses;

public static class PDFTargetXFA
{
    public static void AddControlNameAnnotationsToAllControls(string sourceFilePath, string targetFilePath, string fieldName)
        => PDFTargetAcroforms.AddControlNameAnnotationsToAllControls(sourceFilePath, targetFilePath, fieldName);
}
