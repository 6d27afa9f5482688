using BulkPDF_Business_Core.DocumentClasses.Fields;

namespace BulkPDF_Business_Core.DocumentClasses;

public class PDFSourceXFA : PDFSource
{
    public override bool IsXfa => true;

    public override List<NormalField> GetFields() => throw new NotImplementedException();
}
