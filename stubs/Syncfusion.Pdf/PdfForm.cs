// Stand-in for Syncfusion.Pdf.Interactive.PdfForm (Syncfusion is a paid package that cannot be had here).
// Flattening makes every field read-only and drops the XFA entry, on PDFsharp's AcroForm dictionary.
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Advanced;

namespace Syncfusion.Pdf.Interactive;

public class PdfForm
{
    private readonly PdfAcroForm acroForm;

    internal PdfForm(PdfAcroForm acroForm)
    {
        this.acroForm = acroForm;
    }

    public PdfAcroField.PdfAcroFieldCollection Fields => acroForm.Fields;

    public bool Flatten { get; set; }

    internal static void FlattenFields(PdfAcroForm acroForm)
    {
        acroForm.Elements.Remove("/XFA");
        foreach (var field in acroForm.Fields.Elements.OfType<PdfReference>().Select(reference => reference.Value).OfType<PdfDictionary>())
            field.Elements.SetInteger("/Ff", field.Elements.GetInteger("/Ff") | 1);
    }
}
