/*
 * Loads an XML file into a DataSet, and ReadXml infers the tables and columns from the elements or
 * from an inline schema.
 */
using System.Data;
using BulkPDF_Business_Core.DataSources;

namespace BulkPDF_Business_Core.DataSource;

public class XML : DataSetDataSource
{
    public XML(string filePath)
        : base(filePath)
    {
    }

    protected override DataSet LoadDataSet()
    {
        var dataSet = new DataSet();
        dataSet.ReadXml(FilePath);
        return dataSet;
    }
}
