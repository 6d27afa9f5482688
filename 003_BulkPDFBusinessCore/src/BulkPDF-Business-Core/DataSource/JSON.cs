using System.Data;
using BulkPDF_Business_Core.DataSources;
using Newtonsoft.Json.Linq;

namespace BulkPDF_Business_Core.DataSource;

public class JSON : DataSetDataSource
{
    public JSON(string filePath)
        : base(filePath)
    {
    }

    protected override DataSet LoadDataSet()
    {
        var dataSet = new DataSet();
        foreach (var property in JObject.Parse(File.ReadAllText(FilePath)).Properties().Where(x => x.Value is JArray))
        {
            var table = dataSet.Tables.Add(property.Name);
            foreach (var record in property.Value.OfType<JObject>())
            {
                foreach (var cell in record.Properties().Where(x => !table.Columns.Contains(x.Name)))
                    table.Columns.Add(cell.Name);
                var row = table.NewRow();
                foreach (var cell in record.Properties())
                    row[cell.Name] = cell.Value.Type == JTokenType.Null ? DBNull.Value : cell.Value.ToString();
                table.Rows.Add(row);
            }
        }

        return dataSet;
    }
}
