/*
 * Base for fields drawn onto a page rather than found in the source form: a 1-based page, a
 * top-left position, and ApplyToDocument, which places the field for one row. ISizeProperty marks
 * fields with an editable rectangle size.
 */
using System.Drawing;
using BulkPDF_Business_Core.Configuration;
using Newtonsoft.Json;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

public interface ISizeProperty
{
    SizeF Size { get; set; }
}

public abstract class SpecialField : Field
{
    public string Description { get; set; } = string.Empty;

    public int PageNumber { get; set; } = 1;

    public PointF Position { get; set; }

    [JsonIgnore]
    public ValueSource ValueSource => FieldSetableOptions.ValueSource;

    internal abstract void ApplyToDocument(PdfDocument document, Configuration20211011 configuration, int rowIndex);
}
