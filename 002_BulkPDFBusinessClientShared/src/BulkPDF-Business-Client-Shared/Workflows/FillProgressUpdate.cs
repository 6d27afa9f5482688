/*
 * Carries one fill-progress report: the current step, the maximum and a message.
 */
namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed record FillProgressUpdate(int Current, int Max, string Message)
{
}
