/*
 * Builds test inputs with PdfSharp and Newtonsoft.Json: an AcroForm, an XFA form, JSON data files,
 * and a session that joins them, plus a reader for filled values. NewForm creates one page with
 * empty /Annots and /Fields arrays; Field and Widget append to these. Indirect registers each
 * dictionary so it has a reference to store.
 */
using System.Text;
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Core.DataSource;
using BulkPDF_Business_Core.DocumentClasses;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BulkPDF_Business.Tests;

internal static class TestForms
{
    // One page: text "Name", check box "Agree", radio "Color" (Red/Green/Blue), list box "Size" (S/M/L), combo box "City" (Berlin/Paris).
    public static string CreateAcroForm(string path)
    {
        var (document, page, fields) = NewForm();
        Field(document, page, fields, "Name", "/Tx", 0, 700);
        States(document, Field(document, page, fields, "Agree", "/Btn", 0, 650), "/Yes");
        // 1 << 15 sets /Ff bit 16, the radio flag. The parent has no widget of its own; its three
        // kids carry the rectangles and one on state each.
        var radio = Field(document, page, fields, "Color", "/Btn", 1 << 15, 600, isWidget: false);
        var kids = new PdfArray(document);
        radio.Elements["/Kids"] = kids;
        foreach (var (option, i) in new[] { "Red", "Green", "Blue" }.Select((x, i) => (x, i)))
        {
            // The kids sit 30 apart, at x = 50, 80 and 110 for Red, Green and Blue.
            var kid = Widget(document, page, 50 + i * 30, 600, 20);
            kid.Elements["/Parent"] = radio.Reference;
            States(document, kid, "/" + option);
            kids.Elements.Add(kid.Reference!);
        }

        Field(document, page, fields, "Size", "/Ch", 0, 550).Elements["/Opt"] = Strings(document, "S", "M", "L");
        // 1 << 17 sets /Ff bit 18, which makes this choice field a combo box; Size, with no flags,
        // is a list box.
        Field(document, page, fields, "City", "/Ch", 1 << 17, 500).Elements["/Opt"] = Strings(document, "Berlin", "Paris");
        document.Save(path);
        return path;
    }

    // XFA template with form1.Name (text) and form1.Agree (check box, on "1", off "0"): a packet array, or one XDP stream.
    public static string CreateXfaForm(string path, bool asOneStream = false)
    {
        var (document, _, _) = NewForm();
        var packets = new PdfArray(document);
        (string Name, string Xml)[] parts =
        [
            ("template", "<template xmlns=\"http://www.xfa.org/schema/xfa-template/3.3/\"><subform name=\"form1\"><field name=\"Name\"><ui><textEdit/></ui></field>"
                         + "<field name=\"Agree\"><ui><checkButton/></ui><items><integer>1</integer><integer>0</integer></items></field></subform></template>"),
            ("datasets", "<xfa:datasets xmlns:xfa=\"http://www.xfa.org/schema/xfa-data/1.0/\"><xfa:data><form1><Name>old</Name></form1></xfa:data></xfa:datasets>")
        ];
        if (asOneStream)
            parts = [("xdp", $"<xdp:xdp xmlns:xdp=\"http://ns.adobe.com/xdp/\">{parts[0].Xml}{parts[1].Xml}</xdp:xdp>")];
        foreach (var (name, xml) in parts)
        {
            var stream = Indirect(document);
            stream.CreateStream(Encoding.UTF8.GetBytes(xml));
            // The packet array alternates a name string and its stream reference.
            packets.Elements.Add(new PdfString(name));
            packets.Elements.Add(stream.Reference!);
        }

        // For the single-stream case, /XFA takes packets.Elements[1], the stream reference,
        // instead of the name/stream array.
        document.Internals.Catalog.Elements.GetDictionary("/AcroForm")!.Elements["/XFA"] = asOneStream ? packets.Elements[1] : packets;
        document.Save(path);
        return path;
    }

    // {"Table":[row, ...]}: each row an object whose properties are the columns.
    public static string WriteJson(string path, params object[] rows)
    {
        File.WriteAllText(path, JsonConvert.SerializeObject(new { Table = rows }));
        return path;
    }

    // A session on folder/form.pdf and folder/data.json (rows), each form field mapped to the column of its name, output folder/out.
    public static BulkPdfClientSession CreateSession(string folder, params object[] rows)
    {
        var session = new BulkPdfClientSession();
        session.ReplaceDataSource(new JSON(WriteJson(Path.Combine(folder, "data.json"), rows)));
        session.ReplacePdfSource(new PDFSourceAcroforms { SourceFilePath = CreateAcroForm(Path.Combine(folder, "form.pdf")) });
        // Columns come from the first row's property names. Only form fields with a matching name
        // get a mapping.
        var columns = rows[0].GetType().GetProperties().Select(x => x.Name).ToList();
        foreach (var field in session.Configuration!.NormalFields.Where(x => columns.Contains(x.Name)))
            _ = new NormalFieldMappingRow(field) { DataSource = field.Name };
        session.SetOutputFolder(Path.Combine(folder, "out"));
        return session;
    }

    // Field name -> value (/V: strings as they are, names without the slash).
    public static Dictionary<string, string> ReadValues(string path, string? password = null)
    {
        using var document = PdfReader.Open(path, password, PdfDocumentOpenMode.Import);
        var form = document.AcroForm!;
        // Fields with no value, or a value of another type, read as an empty string.
        return form.Fields.Names.ToDictionary(x => x, x => form.Fields[x]!.Value switch
        {
            PdfString value => value.Value,
            PdfName value => value.Value.TrimStart('/'),
            _ => string.Empty
        });
    }

    private static (PdfDocument Document, PdfPage Page, PdfArray Fields) NewForm()
    {
        var document = new PdfDocument();
        var page = document.AddPage();
        // /Annots is created up front because Widget appends to it through GetArray(...)!.
        page.Elements["/Annots"] = new PdfArray(document);
        var form = new PdfDictionary(document);
        var fields = new PdfArray(document);
        form.Elements["/Fields"] = fields;
        document.Internals.Catalog.Elements["/AcroForm"] = form;
        return (document, page, fields);
    }

    private static PdfDictionary Field(PdfDocument document, PdfPage page, PdfArray fields, string name, string type, int flags, double y, bool isWidget = true)
    {
        // A non-widget field, such as the radio parent, is a plain indirect dictionary with no
        // /Rect and no page link.
        var field = isWidget ? Widget(document, page, 50, y, 150) : Indirect(document);
        field.Elements.SetString("/T", name);
        field.Elements.SetName("/FT", type);
        field.Elements.SetInteger("/Ff", flags);
        fields.Elements.Add(field.Reference!);
        return field;
    }

    private static PdfDictionary Widget(PdfDocument document, PdfPage page, double x, double y, double width)
    {
        var widget = Indirect(document);
        widget.Elements.SetName("/Type", "/Annot");
        widget.Elements.SetName("/Subtype", "/Widget");
        // Every widget is 20 high; the width varies per call.
        widget.Elements.SetRectangle("/Rect", new PdfRectangle(new XRect(x, y, width, 20)));
        widget.Elements["/P"] = page.Reference;
        page.Elements.GetArray("/Annots")!.Elements.Add(widget.Reference!);
        return widget;
    }

    /// <summary>
    /// Gives a button widget a normal appearance with two states. The on state draws a filled 12×12
    /// square at (4, 4) in a 20×20 box, /Off draws nothing, and /AS starts at /Off, so the button
    /// begins unset.
    /// </summary>
    private static void States(PdfDocument document, PdfDictionary widget, string on)
    {
        var normal = new PdfDictionary(document);
        foreach (var state in new[] { on, "/Off" })
        {
            var stream = Indirect(document);
            stream.Elements.SetName("/Subtype", "/Form");
            stream.Elements.SetRectangle("/BBox", new PdfRectangle(new XRect(0, 0, 20, 20)));
            stream.CreateStream(Encoding.ASCII.GetBytes(state == on ? "4 4 12 12 re f" : string.Empty));
            normal.Elements[state] = stream.Reference;
        }

        var appearance = new PdfDictionary(document);
        appearance.Elements["/N"] = normal;
        widget.Elements["/AP"] = appearance;
        widget.Elements.SetName("/AS", "/Off");
    }

    private static PdfDictionary Indirect(PdfDocument document)
    {
        var dictionary = new PdfDictionary(document);
        document.Internals.AddObject(dictionary);
        return dictionary;
    }

    private static PdfArray Strings(PdfDocument document, params string[] values)
        => new(document, values.Select(x => new PdfString(x)).ToArray());
}
