/*
 * Tests a SQL Server connection string by opening and disposing a connection; it never returns
 * false, so any failure surfaces as an exception from Open.
 */
using Microsoft.Data.SqlClient;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultSqlConnectionTester : ISqlConnectionTester
{
    public bool CanConnect(string connectionString)
    {
        using var connection = new SqlConnection(connectionString);
        connection.Open();

        return true;
    }
}
