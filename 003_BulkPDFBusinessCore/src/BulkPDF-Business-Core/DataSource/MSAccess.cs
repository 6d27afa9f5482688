/*
 * Loads every user table of an Access database into one DataSet through OLE DB, one DataTable per
 * table. MSAccessQuery shares OpenConnection, which refuses to run where OLE DB is unavailable.
 */
using System.Data;
using System.Data.OleDb;
using BulkPDF_Business_Core.DataSources;
using BulkPDF_Business_Core.PlatformSpecific.PlatformServices;

namespace BulkPDF_Business_Core.DataSource;

public class MSAccess : DataSetDataSource
{
    public MSAccess(string filePath)
        : base(filePath)
    {
    }

    protected override DataSet LoadDataSet()
    {
        using var connection = OpenConnection(FilePath);
        var dataSet = new DataSet();
        // The restrictions are catalog, schema, table name and table type; "TABLE" leaves out
        // views and system tables.
        var tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, [null, null, null, "TABLE"])!;
        foreach (var tableName in tables.Rows.Cast<DataRow>().Select(x => (string)x["TABLE_NAME"]))
        {
            // The brackets let table names contain spaces.
            using var adapter = new OleDbDataAdapter($"SELECT * FROM [{tableName}]", connection);
            adapter.Fill(dataSet, tableName);
        }

        return dataSet;
    }

    internal static OleDbConnection OpenConnection(string filePath)
    {
        if (!PlatformHelper.Current.IsOleDbSupported)
            throw new NotSupportedException("MS Access data sources need OLE DB, which is available on Windows only.");

        var connection = new OleDbConnection($"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={filePath}");
        connection.Open();
        return connection;
    }
}
