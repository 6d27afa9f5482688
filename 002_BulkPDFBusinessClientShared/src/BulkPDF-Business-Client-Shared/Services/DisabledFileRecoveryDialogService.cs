/*
 * Stands in for the file recovery dialog without showing anything and always answers false.
 */
using BulkPDF_Business_Client_Shared.Workflows;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DisabledFileRecoveryDialogService : IFileRecoveryDialogService
{
    public Task<bool> ShowAsync(FileRecoveryViewModel viewModel) => Task.FromResult(false);
}
