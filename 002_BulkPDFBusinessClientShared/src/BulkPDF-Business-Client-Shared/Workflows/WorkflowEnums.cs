/*
 * Identifiers for the wizard's steps and for whether a fill run produces PDFs, mail or both.
 */
namespace BulkPDF_Business_Client_Shared.Workflows;

public enum BulkPdfWizardStepId
{
    Landing,
    DataSelection,
    PdfSelection,
    Processing,
    Finish,
    Letter
}

public enum FillExecutionMode
{
    PdfOnly,
    MailOnly,
    PdfAndMail
}
