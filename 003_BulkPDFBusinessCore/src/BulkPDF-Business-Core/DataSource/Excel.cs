/*
 * Loads a spreadsheet workbook into the DataSet that the base class requests through LoadDataSet.
 * ReadSheets first copies every sheet into raw rows of cell values. AddTable then builds one
 * DataTable per sheet, taking column names from the sheet's first row.
 */
using System.Data;
using System.Globalization;
using System.Text;
using BulkPDF_Business_Core.DataSources;
using ExcelDataReader;

namespace BulkPDF_Business_Core.DataSource;

public class Excel : DataSetDataSource
{
    /// <summary>
    /// ExcelDataReader needs the code-page encodings registered on .NET Core to decode older .xls
    /// workbooks.
    /// </summary>
    static Excel() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public Excel(string filePath)
        : base(filePath)
    {
    }

    protected override DataSet LoadDataSet()
    {
        var dataSet = new DataSet();
        foreach (var (name, rows) in ReadSheets(FilePath))
            AddTable(dataSet, name, rows);
        return dataSet;
    }

    internal static List<(string Name, List<object?[]> Rows)> ReadSheets(string filePath)
    {
        // FileShare.ReadWrite lets the workbook be read while another program still has it open
        // for writing.
        using var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var reader = ExcelReaderFactory.CreateReader(stream);
        var sheets = new List<(string Name, List<object?[]> Rows)>();
        do
        {
            var rows = new List<object?[]>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
            sheets.Add((reader.Name, rows));
        }
        while (reader.NextResult());

        return sheets;
    }

    internal static void AddTable(DataSet dataSet, string name, List<object?[]> rows)
    {
        var table = dataSet.Tables.Add(name);
        // A sheet with no rows still gets a table, with no columns.
        if (rows.Count == 0)
            return;
        foreach (var header in rows[0])
        {
            var caption = Convert.ToString(header, CultureInfo.CurrentCulture);
            var columnName = caption;
            // Duplicate captions get a number appended, so three "Name" headers become "Name",
            // "Name 2" and "Name 3".
            for (var number = 2; table.Columns.Cast<DataColumn>().Any(x => x.ColumnName == columnName); number++)
                columnName = $"{caption} {number}";
            table.Columns.Add(columnName, typeof(object));
        }
        // Rows whose cells are all null are dropped.
        foreach (var row in rows.Skip(1).Where(x => x.Any(value => value != null)))
            table.Rows.Add(row);
    }
}
