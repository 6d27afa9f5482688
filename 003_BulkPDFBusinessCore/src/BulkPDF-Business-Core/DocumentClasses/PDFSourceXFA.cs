/*
 * Reads and fills XFA forms, whose fields are defined in an XML template packet and whose values
 * sit in an XML datasets packet under the AcroForm's /XFA entry. GetFields walks the template's
 * containers into dotted field paths and picks a field kind from each field's ui element. It then
 * reads each current value from the data node at the same path. Fill writes values into the data
 * tree, creating missing nodes, can mark template fields read-only, and stores both packets back
 * uncompressed.
 */
using System.Text;
using System.Xml.Linq;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BulkPDF_Business_Core.DocumentClasses;

public class PDFSourceXFA : PDFSource
{
    public override bool IsXfa => true;

    public override List<NormalField> GetFields()
    {
        using var document = Open(PdfDocumentOpenMode.Import);
        var data = GetData(LoadPacket(document, "datasets").Root);
        var fields = new List<NormalField>();
        foreach (var (name, element) in GetTemplateFields(LoadPacket(document, "template").Root))
        {
            var items = GetItems(element);
            var ui = Children(element, "ui").FirstOrDefault()?.Elements().FirstOrDefault();
            // An exclGroup becomes a radio button, and each of its fields supplies an option from
            // its first item or its name. Buttons are skipped. A choiceList with open "always" or
            // "multiSelect" becomes a list box and any other choiceList a combo box. All remaining
            // fields, including those without a ui element, become text boxes.
            NormalField? field = (element.Name.LocalName, ui?.Name.LocalName) switch
            {
                ("exclGroup", _) => new RadioButtonField { Options = Children(element, "field").Select(x => GetItems(x).FirstOrDefault() ?? (string?)x.Attribute("name") ?? string.Empty).ToList() },
                (_, "button") => null,
                (_, "signature") => new SignatureField(),
                (_, "checkButton") => new CheckBoxField(),
                (_, "choiceList") when (string?)ui!.Attribute("open") is "always" or "multiSelect" => new ListBoxField { GivenDefaultValues = items },
                (_, "choiceList") => new ComboBoxField { GivenDefaultValues = items },
                _ => new TextBoxField()
            };
            if (field == null)
                continue;
            field.Name = name;
            var value = Find(data, name)?.Value ?? string.Empty;
            // A check box's value becomes "True" or "False" by comparing the data with the checked
            // value: with items "Y","N", data "Y" gives "True".
            field.CurrentValue = field is CheckBoxField ? (value == GetCheckValue(element, true)).ToString() : value;
            fields.Add(field);
        }

        return fields;
    }

    internal override void Fill(PdfDocument document, IReadOnlyList<(NormalField Field, string Value)> values)
    {
        var datasets = LoadPacket(document, "datasets");
        // When /XFA is a single stream, LoadPacket returns that same stream for any name, so the
        // datasets packet is reused as the template instead of being parsed a second time.
        var template = GetXfa(document) is PdfArray ? LoadPacket(document, "template") : datasets;
        var data = GetData(datasets.Root);
        // DistinctBy keeps the first element of each repeated path, so ToDictionary does not throw
        // on duplicate paths.
        var elements = GetTemplateFields(template.Root).DistinctBy(x => x.Name).ToDictionary(x => x.Name, x => x.Element);
        foreach (var (field, value) in values)
        {
            try
            {
                // A name missing from the template throws KeyNotFoundException here.
                var element = elements[field.Name];
                // Walks the dotted name through the data tree and adds missing elements without a
                // namespace: "form1.name" creates form1 and name if absent. Find matches on local
                // names only, so it finds these added elements again.
                var node = field.Name.Split('.').Aggregate(data, (parent, segment) => Find(parent, segment) ?? AddChild(parent, segment));
                // bool.Parse throws for any value other than "True" or "False", ignoring case.
                node.Value = field is CheckBoxField ? GetCheckValue(element, bool.Parse(value)) : value;
                if (field.FieldSetableOptions.WriteProtection)
                    element.SetAttributeValue("access", "readOnly");
            }
            catch
            {
                // The field is marked and the exception rethrown, so the remaining values are
                // skipped and neither packet is saved.
                field.ErrorOccured = true;
                throw;
            }
        }

        // Both packets are written back, even when no read-only flag changed in the template.
        SavePacket(datasets.Stream, datasets.Root);
        SavePacket(template.Stream, template.Root);
    }

    internal static PdfObject? GetXfa(PdfDocument document)
        => document.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetObject("/XFA");

    private static (PdfDictionary Stream, XElement Root) LoadPacket(PdfDocument document, string name)
    {
        var xfa = GetXfa(document);
        var stream = xfa as PdfDictionary;
        if (xfa is PdfArray packets)
        {
            // The array alternates name and stream, as [name, stream, name, stream, …]. The i + 1
            // bound skips a trailing name that has no stream, and the last matching name wins.
            for (var i = 0; i + 1 < packets.Elements.Count; i += 2)
            {
                if (packets.Elements.GetString(i) == name)
                    stream = packets.Elements.GetDictionary(i + 1);
            }
        }

        if (stream?.Stream == null)
            throw new InvalidDataException($"The XFA form has no {name} packet.");
        // UnfilteredValue gives the decoded bytes, so compressed packets parse as plain XML.
        return (stream, XElement.Load(new MemoryStream(stream.Stream.UnfilteredValue)));
    }

    private static void SavePacket(PdfDictionary stream, XElement root)
    {
        // The new bytes are stored raw, so the old filter entries must go; otherwise readers would
        // try to decompress plain XML.
        stream.Elements.Remove("/Filter");
        stream.Elements.Remove("/DecodeParms");
        stream.Stream.Value = Encoding.UTF8.GetBytes(root.ToString(SaveOptions.DisableFormatting));
    }

    private static XElement GetData(XElement packetRoot)
    {
        var datasets = packetRoot.DescendantsAndSelf().First(x => x.Name.LocalName == "datasets");
        // If no data element exists, one is created in the datasets element's namespace.
        return Children(datasets, "data").FirstOrDefault() ?? AddChild(datasets, datasets.Name.Namespace + "data");
    }

    private static IEnumerable<(string Name, XElement Element)> GetTemplateFields(XElement packetRoot)
        => GetTemplateFields(packetRoot.DescendantsAndSelf().First(x => x.Name.LocalName == "template"), string.Empty);

    private static IEnumerable<(string Name, XElement Element)> GetTemplateFields(XElement container, string prefix)
    {
        foreach (var element in container.Elements())
        {
            var name = (string?)element.Attribute("name");
            switch (element.Name.LocalName)
            {
                // Named containers add "name." to the path, and unnamed ones pass the prefix on
                // unchanged. Field "name" in subform "form1" inside an unnamed root subform thus
                // becomes "form1.name".
                case "subform" or "subformSet" or "area":
                    foreach (var child in GetTemplateFields(element, string.IsNullOrEmpty(name) ? prefix : prefix + name + "."))
                        yield return child;
                    break;
                // Unnamed fields and groups are skipped. The fields inside an exclGroup are not
                // listed on their own, and other elements are ignored.
                case "field" or "exclGroup" when !string.IsNullOrEmpty(name):
                    yield return (prefix + name, element);
                    break;
            }
        }
    }

    private static IEnumerable<XElement> Children(XElement element, string localName)
        => element.Elements().Where(x => x.Name.LocalName == localName);

    /// <summary>
    /// Item lists with save="1" are sorted first, so stored values win over display texts. With no
    /// items, the result is an empty list.
    /// </summary>
    private static List<string> GetItems(XElement field)
        => Children(field, "items").OrderByDescending(x => (string?)x.Attribute("save") == "1").FirstOrDefault()?.Elements().Select(x => x.Value).ToList() ?? [];

    /// <summary>
    /// The first item is the checked value and the second the unchecked one, falling back to "1"
    /// and "0".
    /// </summary>
    private static string GetCheckValue(XElement field, bool isChecked)
        => GetItems(field).ElementAtOrDefault(isChecked ? 0 : 1) ?? (isChecked ? "1" : "0");

    /// <summary>
    /// Each segment matches a child's local name; the result is null at the first segment with no
    /// match, or when the parent is null.
    /// </summary>
    private static XElement? Find(XElement? parent, string path)
        => path.Split('.').Aggregate(parent, (node, segment) => node?.Elements().FirstOrDefault(x => x.Name.LocalName == segment));

    private static XElement AddChild(XElement parent, XName name)
    {
        var child = new XElement(name);
        parent.Add(child);
        return child;
    }
}
