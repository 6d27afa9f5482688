/*
 * Contract for tabular input: call Open before reading tables, columns and values, and Close
 * afterwards.
 */
namespace BulkPDF_Business_Core.DataSource;

public interface IDataSource
{
    string FilePath { get; set; }

    void Open();

    void Close();

    IEnumerable<string> GetTableNames();

    int GetNumberOfUseableRows(string tableName);

    IReadOnlyList<string> GetColumnNames(string tableName);

    string GetValue(string tableName, string columnName, int rowIndex);
}
