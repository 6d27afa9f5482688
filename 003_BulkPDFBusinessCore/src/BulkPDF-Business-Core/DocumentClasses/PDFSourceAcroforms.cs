/*
 * Reads and writes AcroForm fields through PDFsharp's low-level dictionaries. GetFormFields walks
 * the /Fields tree, joining /T names with dots, and yields the terminal fields. GetFields maps
 * each one to a NormalField by type and flags, reading inherited entries through Owner. SetValue
 * writes values back: check boxes and radio buttons switch each widget's /AS state, while other
 * fields get /V and a new appearance stream from SetAppearance. The static helpers are also used
 * by AdditionalNormalField, SignatureField and PDFTargetAcroforms.
 */
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BulkPDF_Business_Core.DocumentClasses;

public class PDFSourceAcroforms : PDFSource
{
    /// <summary>
    /// /Ff bits from the PDF form spec: bit 1 read-only, bit 16 radio, bit 17 push button, bit 18
    /// combo.
    /// </summary>
    private const int ReadOnlyFlag = 1;
    private const int RadioFlag = 1 << 15;
    private const int PushButtonFlag = 1 << 16;
    private const int ComboFlag = 1 << 17;

    /// <summary>
    /// Reads XForm's non-public PdfForm to reference the form XObject as the /N appearance.
    /// </summary>
    private static readonly PropertyInfo PdfFormProperty = typeof(XForm).GetProperty("PdfForm", BindingFlags.Instance | BindingFlags.NonPublic)!;

    public override bool IsXfa => false;

    public override List<NormalField> GetFields()
    {
        using var document = Open(PdfDocumentOpenMode.Import);
        var fields = new List<NormalField>();
        foreach (var (name, dictionary) in GetFormFields(document))
        {
            var flags = GetFlags(dictionary);
            // /FT and /Ff may be inherited from a parent, so they are looked up through Owner.
            // Push buttons and unknown types become null and are skipped.
            NormalField? field = Owner(dictionary, "/FT")?.Elements.GetName("/FT") switch
            {
                "/Tx" => new TextBoxField(),
                "/Btn" when (flags & RadioFlag) != 0 => new RadioButtonField { Options = GetRadioOptions(dictionary).Distinct().ToList() },
                "/Btn" when (flags & PushButtonFlag) == 0 => new CheckBoxField(),
                "/Ch" when (flags & ComboFlag) != 0 => new ComboBoxField { GivenDefaultValues = GetOptions(dictionary) },
                "/Ch" => new ListBoxField { GivenDefaultValues = GetOptions(dictionary) },
                "/Sig" => new SignatureField(),
                _ => null
            };
            if (field == null)
                continue;
            field.Name = name;
            // Check boxes are "True" unless /V is /Off; names lose their leading slash. Without /V
            // a check box is "False" and other fields are empty.
            field.CurrentValue = Owner(dictionary, "/V")?.Elements["/V"] switch
            {
                PdfName value when field is CheckBoxField => (value.Value != "/Off").ToString(),
                PdfName value => value.Value.TrimStart('/'),
                PdfString value => value.Value,
                _ => field is CheckBoxField ? bool.FalseString : string.Empty
            };
            fields.Add(field);
        }

        return fields;
    }

    internal override void Fill(PdfDocument document, IReadOnlyList<(NormalField Field, string Value)> values)
    {
        // With duplicate names the first field wins; a configured name missing here throws
        // KeyNotFoundException from the indexer.
        var formFields = GetFormFields(document).DistinctBy(x => x.Name).ToDictionary(x => x.Name, x => x.Field);
        foreach (var (field, value) in values)
        {
            try
            {
                SetValue(document, formFields[field.Name], field, value);
            }
            catch
            {
                // Marks the failing field before rethrowing, so the caller can see which one
                // broke.
                field.ErrorOccured = true;
                throw;
            }
        }
    }

    internal static IEnumerable<(string Name, PdfDictionary Field)> GetFormFields(PdfDocument document)
    {
        var fields = document.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetArray("/Fields");
        // No /AcroForm or no /Fields gives an empty sequence.
        return fields == null ? [] : GetFormFields(fields, string.Empty);
    }

    internal static List<PdfDictionary> GetWidgets(PdfDictionary field)
        => field.Elements.GetArray("/Kids") is { } kids ? GetDictionaries(kids) : [field];

    private static IEnumerable<(string Name, PdfDictionary Field)> GetFormFields(PdfArray fields, string prefix)
    {
        foreach (var field in GetDictionaries(fields))
        {
            var name = prefix + field.Elements.GetString("/T");
            var kids = field.Elements.GetArray("/Kids");
            // Kids count as child fields only if one has /T. Example: "address" with child "city"
            // yields "address.city".
            if (kids != null && GetDictionaries(kids).Any(x => x.Elements.ContainsKey("/T")))
            {
                foreach (var child in GetFormFields(kids, name + "."))
                    yield return child;
            }
            else
                yield return (name, field);
        }
    }

    private static List<PdfDictionary> GetDictionaries(PdfArray array)
        => Enumerable.Range(0, array.Elements.Count).Select(array.Elements.GetDictionary).OfType<PdfDictionary>().ToList();

    private static PdfDictionary? Owner(PdfDictionary field, string key)
    {
        // Walks up /Parent until a dictionary holds the key, as PDF inheritable attributes
        // require.
        for (var current = field; current != null; current = current.Elements.GetDictionary("/Parent"))
        {
            if (current.Elements.ContainsKey(key))
                return current;
        }

        return null;
    }

    private static int GetFlags(PdfDictionary field) => Owner(field, "/Ff")?.Elements.GetInteger("/Ff") ?? 0;

    private static List<string> GetOptions(PdfDictionary field)
    {
        var options = Owner(field, "/Opt")?.Elements.GetArray("/Opt");
        if (options == null)
            return [];
        // /Opt entries may be [export, display] pairs; the export value is taken.
        return Enumerable.Range(0, options.Elements.Count)
            .Select(i => options.Elements.GetArray(i) is { } pair ? pair.Elements.GetString(0) : options.Elements.GetString(i))
            .ToList();
    }

    private static List<string> GetRadioOptions(PdfDictionary field)
    {
        var options = GetOptions(field);
        // Yields one option per widget: the /Opt entry at that index, or else the widget's
        // on-state name without its slash.
        return GetWidgets(field).Select((widget, i) => i < options.Count ? options[i] : GetOnState(widget).TrimStart('/')).ToList();
    }

    private static string GetOnState(PdfDictionary widget)
        => widget.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N")?.Elements.KeyNames
            .Select(x => x.Value).FirstOrDefault(x => x != "/Off") ?? "/Yes";

    internal static void SetValue(PdfDocument document, PdfDictionary dictionary, NormalField field, string value)
    {
        var widgets = GetWidgets(dictionary);
        switch (field)
        {
            case SignatureField:
                break;
            case CheckBoxField:
                // bool.Parse throws on anything but true or false, which IsTheNewValueUseableCheck
                // is meant to catch earlier.
                var isChecked = bool.Parse(value);
                foreach (var widget in widgets)
                    widget.Elements.SetName("/AS", isChecked ? GetOnState(widget) : "/Off");
                // /V takes the on-state name of the first widget.
                dictionary.Elements.SetName("/V", isChecked ? GetOnState(widgets[0]) : "/Off");
                break;
            case RadioButtonField:
                var options = GetRadioOptions(dictionary);
                for (var i = 0; i < widgets.Count; i++)
                    widgets[i].Elements.SetName("/AS", options[i] == value ? GetOnState(widgets[i]) : "/Off");
                var selectedIndex = options.IndexOf(value);
                dictionary.Elements.SetName("/V", selectedIndex < 0 ? "/Off" : GetOnState(widgets[selectedIndex]));
                break;
            default:
                dictionary.Elements.SetString("/V", value);
                if (field is ListBoxField)
                    dictionary.Elements["/I"] = new PdfArray(document, new PdfInteger(GetOptions(dictionary).IndexOf(value)));
                if (field.FieldSetableOptions.TextAlignment is { } alignment)
                    dictionary.Elements.SetInteger("/Q", (int)alignment);
                foreach (var widget in widgets)
                    SetAppearance(document, widget, value, field.FieldSetableOptions);
                break;
        }

        if (field.FieldSetableOptions.WriteProtection)
            dictionary.Elements.SetInteger("/Ff", GetFlags(dictionary) | ReadOnlyFlag);
    }

    private static void SetAppearance(PdfDocument document, PdfDictionary widget, string text, FieldSetableOptions options)
    {
        var rectangle = widget.Elements.GetRectangle("/Rect");
        // Takes the size before "Tf" in /DA; a missing or zero size falls back to min(12, 70 % of
        // height), so height 20 gives 12 and height 10 gives 7.
        var size = Regex.Match(Owner(widget, "/DA")?.Elements.GetString("/DA") ?? string.Empty, @"([\d.]+)\s+Tf");
        var fontSize = size.Success && double.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) is > 0 and var daSize
            ? daSize
            : Math.Min(12, rectangle.Height * 0.7);
        var color = options.CustomFontColor is { } c ? XColor.FromArgb(c.A, c.R, c.G, c.B) : XColors.Black;
        var format = options.TextAlignment switch
        {
            TextAlignment.Center => XStringFormats.Center,
            TextAlignment.Right => XStringFormats.CenterRight,
            _ => XStringFormats.CenterLeft
        };
        var form = new XForm(document, new XSize(rectangle.Width, rectangle.Height));
        using (var graphics = XGraphics.FromForm(form))
            graphics.DrawString(text, PdfFonts.Get(options.CustomFont, fontSize), new XSolidBrush(color), new XRect(2, 0, rectangle.Width - 4, rectangle.Height), format);
        form.DrawingFinished();
        var appearance = new PdfDictionary(document);
        appearance.Elements["/N"] = ((PdfDictionary)PdfFormProperty.GetValue(form)!).Reference;
        // Replaces the whole /AP dictionary, so only a normal appearance remains.
        widget.Elements["/AP"] = appearance;
    }
}
