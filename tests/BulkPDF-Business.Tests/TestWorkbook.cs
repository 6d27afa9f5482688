/*
 * Writes a minimal .xlsx: a zip holding the workbook, its relationships, styles and one worksheet
 * part per sheet, with each sheet's rows given as arrays of cell values. Sheet i is linked through
 * relationship r{i} to worksheets/s{i}.xml.
 */
using System.IO.Compression;
using System.Security;

namespace BulkPDF_Business.Tests;

internal static class TestWorkbook
{
    private const string Ns = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";

    public static string Write(string path, params (string Name, object[][] Rows)[] sheets)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string name, string xml)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(xml);
        }

        Add("xl/workbook.xml", $"<workbook {Ns}><sheets>{string.Concat(sheets.Select((x, i) => $"<sheet name=\"{x.Name}\" sheetId=\"{i + 1}\" r:id=\"r{i}\"/>"))}</sheets></workbook>");
        Add("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">{string.Concat(sheets.Select((_, i) => $"<Relationship Id=\"r{i}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/s{i}.xml\"/>"))}</Relationships>");
        // Style index 1 uses built-in number format 14, a date format, which date cells reference
        // with s="1".
        Add("xl/styles.xml", $"<styleSheet {Ns}><cellXfs><xf numFmtId=\"0\"/><xf numFmtId=\"14\"/></cellXfs></styleSheet>");
        foreach (var (sheet, i) in sheets.Select((x, i) => (x, i)))
            Add($"xl/worksheets/s{i}.xml", $"<worksheet {Ns}><sheetData>{string.Concat(sheet.Rows.Select(row => $"<row>{string.Concat(row.Select(Cell))}</row>"))}</sheetData></worksheet>");
        return path;
    }

    /// <summary>
    /// A DateTime becomes an OLE Automation serial number with the date style. Any other value is
    /// written as an XML-escaped inline string.
    /// </summary>
    private static string Cell(object value) => value is DateTime date
        ? $"<c s=\"1\"><v>{date.ToOADate()}</v></c>"
        : $"<c t=\"inlineStr\"><is><t>{SecurityElement.Escape(value.ToString())}</t></is></c>";
}
