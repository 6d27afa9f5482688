/*
 * Reads a spreadsheet with rows and columns swapped: each sheet column becomes one entry passed to
 * Excel.AddTable.
 */
using System.Data;
using BulkPDF_Business_Core.DataSources;

namespace BulkPDF_Business_Core.DataSource;

public class ReversedExcel : DataSetDataSource
{
    public ReversedExcel(string filePath)
        : base(filePath)
    {
    }

    protected override DataSet LoadDataSet()
    {
        var dataSet = new DataSet();
        foreach (var (name, rows) in Excel.ReadSheets(FilePath))
        {
            var columnCount = rows.Count == 0 ? 0 : rows.Max(x => x.Length);
            // Short rows are padded with null. For example, rows ["Name","Ann"] and ["Age"] give
            // columns ["Name","Age"] and ["Ann",null].
            var columns = Enumerable.Range(0, columnCount)
                .Select(column => rows.Select(row => column < row.Length ? row[column] : null).ToArray())
                .ToList();
            Excel.AddTable(dataSet, name, columns);
        }

        return dataSet;
    }
}
