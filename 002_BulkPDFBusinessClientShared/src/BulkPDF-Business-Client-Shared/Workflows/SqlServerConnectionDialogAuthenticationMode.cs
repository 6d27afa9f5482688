/*
 * Pairs a display label with whether that SQL Server authentication choice needs a user name and
 * password. ToString returns the label, so lists show it.
 */
namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed class SqlServerConnectionDialogAuthenticationMode
{
    public SqlServerConnectionDialogAuthenticationMode(string displayName, bool requiresCredentials)
    {
        DisplayName = displayName;
        RequiresCredentials = requiresCredentials;
    }

    public string DisplayName { get; }

    public bool RequiresCredentials { get; }

    public override string ToString()
    {
        return DisplayName;
    }
}
