/*
 * Describes fields that already exist in the source PDF form, one subclass per kind recognised by
 * PDFSourceAcroforms.GetFields. Each holds the dotted full name used to find the form field again
 * and the value read at load time. Subclasses narrow which row values are usable, and
 * SignatureField signs the document where its form field sits.
 */
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Signatures;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public abstract class NormalField : Field
{
    public string Name { get; set; } = string.Empty;

    public string CurrentValue { get; set; } = string.Empty;

    [JsonIgnore]
    public bool HasBeenEdited => FieldSetableOptions.ValueSource.GetFieldValueSourceType() != ValueSourceType.None;

    [JsonIgnore]
    public string Preview => FieldSetableOptions.ValueSource.GetFieldValueSourceType() switch
    {
        ValueSourceType.DataSource => "[" + FieldSetableOptions.ValueSource.DataSource + "]",
        ValueSourceType.Constant => FieldSetableOptions.ValueSource.Constant,
        _ => CurrentValue
    };
}

public class TextBoxField : NormalField
{
    public override string FieldType => "Text box";
}

public class CheckBoxField : NormalField
{
    public override string FieldType => "Check box";

    /// <summary>
    /// Only "True" or "False" in any letter case pass, matching bool.Parse in SetValue.
    /// </summary>
    protected override bool IsValueUseable(string value) => bool.TryParse(value, out _);
}

public class RadioButtonField : NormalField
{
    public List<string> Options { get; set; } = [];

    public override string FieldType => "Radio button";

    /// <summary>
    /// The value must equal one of the export names collected for the radio group.
    /// </summary>
    protected override bool IsValueUseable(string value) => Options.Contains(value);
}

public abstract class ListComboBoxField : NormalField
{
    /// <summary>
    /// Holds the /Opt export values read from the PDF.
    /// </summary>
    public List<string> GivenDefaultValues { get; set; } = [];
}

public class ListBoxField : ListComboBoxField
{
    public override string FieldType => "List box";

    /// <summary>
    /// List boxes need a listed option, while combo boxes accept any text.
    /// </summary>
    protected override bool IsValueUseable(string value) => GivenDefaultValues.Contains(value);
}

public class ComboBoxField : ListComboBoxField
{
    public override string FieldType => "Combo box";
}

public class SignatureField : NormalField
{
    public string? SignaturFilePath { get; set; }

    public string? SignaturPassword { get; set; }

    public override string FieldType => "Signature";

    /// <summary>
    /// Finds the field by name, its first widget and the page whose /Annots holds it. When none is
    /// found, page index 0 and an empty rectangle are used.
    /// </summary>
    internal void ApplyToDocument(PdfDocument document)
    {
        var field = PDFSourceAcroforms.GetFormFields(document).FirstOrDefault(x => x.Name == Name).Field;
        var widget = field == null ? null : PDFSourceAcroforms.GetWidgets(field)[0];
        var pages = document.Pages.Cast<PdfPage>().ToList();
        var page = pages.Find(page => widget != null && page.Elements.GetArray("/Annots")?.Elements.Contains(widget.Reference!) == true);
        var options = new DigitalSignatureOptions
        {
            PageIndex = page == null ? 0 : pages.IndexOf(page),
            Rectangle = widget?.Elements.GetRectangle("/Rect").ToXRect() ?? default
        };
        // When the widget was found on a page, the field leaves /Fields and the widget leaves
        // /Annots, and the signature takes its page and rectangle.
        if (page != null)
        {
            document.Internals.Catalog.Elements.GetDictionary("/AcroForm")!.Elements.GetArray("/Fields")!.Elements.Remove(field!.Reference!);
            page.Elements.GetArray("/Annots")!.Elements.Remove(widget!.Reference!);
        }

        // Loads the PKCS#12 file with its password and signs with a SHA-256 digest.
        var certificate = X509CertificateLoader.LoadPkcs12FromFile(SignaturFilePath!, SignaturPassword);
        DigitalSignatureHandler.ForDocument(document, new PdfSharpDefaultSigner(certificate, PdfMessageDigestType.SHA256, null), options);
    }
}
