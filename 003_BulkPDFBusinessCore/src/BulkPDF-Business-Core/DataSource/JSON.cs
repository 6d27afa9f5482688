/*
 * Loads a JSON file in which each top-level array property becomes a table and each object entry
 * becomes a row. Columns are added as new names appear, so [{"a":1},{"a":2,"b":"x"}] gives columns
 * a and b, with b empty in the first row. Other properties and non-object entries are ignored.
 */
using System.Data;
using BulkPDF_Business_Core.DataSources;
using Newtonsoft.Json;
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
        using var reader = new JsonTextReader(new StreamReader(FilePath)) { DateParseHandling = DateParseHandling.None };
        foreach (var property in JObject.Load(reader).Properties().Where(x => x.Value is JArray))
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
