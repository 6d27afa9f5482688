/*
 * Base class for data sources that load a whole file into an in-memory DataSet. Open loads the
 * data once and keeps it until Close, and any read before that throws InvalidOperationException.
 * Load errors are wrapped with the file path, except NotSupportedException.
 */
using System.Data;
using System.Globalization;
using BulkPDF_Business_Core.DataSource;

namespace BulkPDF_Business_Core.DataSources;

public abstract class DataSetDataSource : IDataSource
{
    private DataSet? dataSet;

    protected DataSetDataSource(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; set; }

    public void Open()
    {
        try
        {
            dataSet ??= LoadDataSet();
        }
        catch (Exception exception) when (exception is not NotSupportedException)
        {
            throw new InvalidOperationException("The data source could not be opened: " + FilePath, exception);
        }
    }

    public void Close()
    {
        dataSet?.Dispose();
        dataSet = null;
    }

    /// <summary>
    /// ToList copies the names, so the list stays usable after Close.
    /// </summary>
    public IEnumerable<string> GetTableNames() => OpenedDataSet.Tables.Cast<DataTable>().Select(x => x.TableName).ToList();

    /// <summary>
    /// Row 0 is a header that returns column names, so 3 data rows give 4 usable rows, indexed 0 to
    /// 3.
    /// </summary>
    public int GetNumberOfUseableRows(string tableName) => GetTable(tableName).Rows.Count + 1;

    public IReadOnlyList<string> GetColumnNames(string tableName)
        => GetTable(tableName).Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();

    public string GetValue(string tableName, string columnName, int rowIndex)
    {
        var table = GetTable(tableName);
        if (rowIndex == 0)
            return columnName;
        // Index 1 maps to the first data row.
        var value = table.Rows[rowIndex - 1][columnName];
        // Uses the current culture, so 1.5 becomes "1,5" under German; DBNull becomes empty.
        return value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
    }

    protected abstract DataSet LoadDataSet();

    private DataSet OpenedDataSet => dataSet ?? throw new InvalidOperationException("The data source is not opened.");

    private DataTable GetTable(string tableName)
        => OpenedDataSet.Tables[tableName] ?? throw new ArgumentException("The table does not exist: " + tableName, nameof(tableName));
}
