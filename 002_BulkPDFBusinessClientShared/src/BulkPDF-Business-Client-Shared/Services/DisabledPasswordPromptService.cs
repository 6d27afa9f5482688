/*
 * Password prompt that never asks the user and always returns null.
 */
namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DisabledPasswordPromptService : IPasswordPromptService
{
    public Task<string?> RequestPasswordAsync(string title, string message) => Task.FromResult<string?>(null);
}
