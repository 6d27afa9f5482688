using System.Drawing;
using BulkPDF_Business_Core.Configuration;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;

namespace BulkPDF_Business_Core.DocumentClasses.Fields.AdditionalNormalFields;

public class AdditionalNormalField : SpecialField
{
    private static readonly SizeF FieldSize = new(150, 20);

    private TextBoxField normalFieldImposter = new();

    public AdditionalNormalField()
    {
        FieldSetableOptions = normalFieldImposter.FieldSetableOptions;
    }

    public TextBoxField NormalFieldImposter
    {
        get => normalFieldImposter;
        set
        {
            normalFieldImposter = value;
            FieldSetableOptions = value.FieldSetableOptions;
        }
    }

    public override string FieldType => "Additional text field";

    public override bool ShouldSerializeFieldSetableOptions() => false;

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
    {
        var page = SpecialFieldPage.GetPage(document, this);
        var catalog = document.Internals.Catalog;
        if (!catalog.Elements.ContainsKey("/AcroForm"))
        {
            var fields = new PdfArray(document);
            document.Internals.AddObject(fields);
            var form = new PdfDictionary(document);
            form.Elements["/Fields"] = fields.Reference;
            document.Internals.AddObject(form);
            catalog.Elements["/AcroForm"] = form.Reference;
        }

        var widget = new PdfDictionary(document);
        widget.Elements["/FT"] = new PdfName("/Tx");
        widget.Elements["/T"] = new PdfString(NormalFieldImposter.Name);
        widget.Elements["/Type"] = new PdfName("/Annot");
        widget.Elements["/Subtype"] = new PdfName("/Widget");
        widget.Elements["/Rect"] = SpecialFieldPage.GetPdfRectangle(document, this, FieldSize);
        widget.Elements["/P"] = page.Reference;
        widget.Elements["/F"] = new PdfInteger(4);
        document.Internals.AddObject(widget);
        if (page.Elements.GetArray("/Annots") is not { } annotations)
            page.Elements["/Annots"] = annotations = new PdfArray(document);
        annotations.Elements.Add(widget.Reference);
        catalog.AcroForm!.Fields.Elements.Add(widget.Reference);

        var textField = (PdfTextField)catalog.AcroForm.Fields[catalog.AcroForm.Fields.Count - 1];
        textField.Font = PdfFontResolver.GetFont(FieldSetableOptions.CustomFont);
        if (FieldSetableOptions.CustomFontColor is { } color)
            textField.ForeColor = XColor.FromArgb(color.A, color.R, color.G, color.B);
        textField.Text = FieldSetableOptions.ValueSource.GetValue(configuration, rowIndex);
        textField.ReadOnly = FieldSetableOptions.WriteProtection;
    }
}
