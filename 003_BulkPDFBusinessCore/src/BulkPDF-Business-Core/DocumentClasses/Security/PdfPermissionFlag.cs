/*
 * Names seven PDF document permissions, such as printing and form filling.
 */
namespace BulkPDF_Business_Core.DocumentClasses.Security;

public enum PdfPermissionFlag
{
    Print,
    FullQualityPrint,
    ModifyDocument,
    ExtractContent,
    Annotations,
    FormFill,
    AssembleDocument
}
