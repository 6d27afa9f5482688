/*
 * Holds the texts for an exception report; the support-ZIP button label defaults to an English
 * caption and the other texts to empty.
 */
namespace BulkPDF_Business_Client_Shared.Services;

public sealed class ExceptionReport
{
    public string ExceptionText { get; init; } = string.Empty;

    public string MailTarget { get; init; } = string.Empty;

    public string SaveSupportZipContent { get; init; } = "Save support ZIP";

    public string SaveSupportZipToolTip { get; init; } = string.Empty;

    public string SupportCode { get; init; } = string.Empty;
}
