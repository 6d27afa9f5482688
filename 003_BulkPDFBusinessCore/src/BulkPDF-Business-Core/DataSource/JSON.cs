using System.Data;
using BulkPDF_Business_Core.DataSources;

namespace BulkPDF_Business_Core.DataSource;

public class JSON : DataSetDataSource
{
    public JSON(string filePath)
        : base(filePath)
    {
    }

    protected override DataSet LoadDataSet() => throw new NotImplementedException();
}
