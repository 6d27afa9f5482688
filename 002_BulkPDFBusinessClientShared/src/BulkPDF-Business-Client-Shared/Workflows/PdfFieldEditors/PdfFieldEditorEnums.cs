namespace BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;

public enum NormalFieldValueSourceMode
{
    None,
    DataSource,
    Constant,
    FormValue
}

// This enum defines SelectFontMode values.
public enum SelectFontMode
{
    Default,
    IncludedFont,
    WindowsFont,
    CustomFont
}
