/*
 * Options for where a normal field's value comes from and which font source applies.
 */
namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public enum NormalFieldValueSourceMode
{
    None,
    DataSource,
    Constant,
    FormValue
}

public enum SelectFontMode
{
    Default,
    IncludedFont,
    WindowsFont,
    CustomFont
}
