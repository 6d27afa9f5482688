using BulkPDF_Business_Core.DocumentClasses.Fields;

namespace BulkPDF_Business_Core.DocumentClasses;

public class PDFSourceAcroforms : PDFSource
{
    public override bool IsXfa => false;

    public override List<NormalField> GetFields() => throw new NotImplementedException();
}
