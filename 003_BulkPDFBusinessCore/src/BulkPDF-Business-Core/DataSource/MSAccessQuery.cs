/*
 * Runs the stored query against an Access database and keeps the result as a single table named
 * "Query".
 */
using System.Data;
using System.Data.OleDb;
using BulkPDF_Business_Core.DataSources;

namespace BulkPDF_Business_Core.DataSource;

public class MSAccessQuery : DataSetDataSource
{
    public const string TableName = "Query";

    public MSAccessQuery(string filePath, string query)
        : base(filePath)
    {
        Query = query;
    }

    /// <summary>
    /// Open caches the loaded data, so a changed query takes effect only after Close and a new
    /// Open.
    /// </summary>
    public string Query { get; set; }

    protected override DataSet LoadDataSet()
    {
        using var connection = MSAccess.OpenConnection(FilePath);
        using var adapter = new OleDbDataAdapter(Query, connection);
        var dataSet = new DataSet();
        adapter.Fill(dataSet, TableName);
        return dataSet;
    }
}
