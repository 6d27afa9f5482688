/*
 * Adds a new text form field to a page of the output PDF at a fixed 150×20 point size and fills it
 * for the row. Name and option handling are taken from an embedded TextBoxField. ApplyToDocument
 * creates the AcroForm, /Fields and /Annots structures when missing. It then builds one dictionary
 * that serves as both field and widget, and hands it to PDFSourceAcroforms.SetValue, which writes
 * the value and draws the appearance.
 */
using System.Drawing;
using BulkPDF_Business_Core.Configuration;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields.AdditionalNormalFields;

public class AdditionalNormalField : SpecialField
{
    private static readonly SizeF FieldSize = new(150, 20);

    private TextBoxField normalFieldImposter = new();

    public AdditionalNormalField()
    {
        // Shares the imposter's options instance, so edits through either object reach both.
        FieldSetableOptions = normalFieldImposter.FieldSetableOptions;
    }

    public TextBoxField NormalFieldImposter
    {
        get => normalFieldImposter;
        set
        {
            normalFieldImposter = value;
            // Re-links the shared options whenever the imposter is replaced.
            FieldSetableOptions = value.FieldSetableOptions;
        }
    }

    public override string FieldType => "Additional text field";

    /// <summary>
    /// The options are serialized through NormalFieldImposter only, so they are not written twice.
    /// </summary>
    public override bool ShouldSerializeFieldSetableOptions() => false;

    internal override void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex)
    {
        var page = SpecialFieldPage.GetPage(document, this);
        var catalog = document.Internals.Catalog;
        if (catalog.Elements.GetDictionary("/AcroForm") is not { } form)
            catalog.Elements["/AcroForm"] = form = new PdfDictionary(document);
        if (form.Elements.GetArray("/Fields") is not { } fields)
            form.Elements["/Fields"] = fields = new PdfArray(document);
        if (page.Elements.GetArray("/Annots") is not { } annotations)
            page.Elements["/Annots"] = annotations = new PdfArray(document);

        var widget = new PdfDictionary(document);
        // Registering it as an indirect object gives it the Reference that the page, the /Fields
        // array and SetValue rely on.
        document.Internals.AddObject(widget);
        widget.Elements.SetName("/FT", "/Tx");
        widget.Elements.SetString("/T", NormalFieldImposter.Name);
        widget.Elements.SetName("/Type", "/Annot");
        widget.Elements.SetName("/Subtype", "/Widget");
        widget.Elements.SetRectangle("/Rect", SpecialFieldPage.GetPdfRectangle(document, this, FieldSize));
        // /F 4 is the PDF Print annotation flag.
        widget.Elements.SetInteger("/F", 4);
        widget.Elements["/P"] = page.Reference;
        // The same reference goes into both arrays because this single dictionary is the field and
        // its widget.
        annotations.Elements.Add(widget.Reference!);
        fields.Elements.Add(widget.Reference!);
        PDFSourceAcroforms.SetValue(document, widget, NormalFieldImposter, FieldSetableOptions.ValueSource.GetValue(configuration, rowIndex));
    }
}
