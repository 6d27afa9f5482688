/*
 * Page lookup and coordinate helpers shared by special fields.
 */
using System.Drawing;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace BulkPDF_Business_Core.DocumentClasses.Fields;

internal static class SpecialFieldPage
{
    /// <summary>
    /// PageNumber is 1-based; values outside the page count throw from the Pages indexer.
    /// </summary>
    public static PdfPage GetPage(PdfDocument document, SpecialField field) => document.Pages[field.PageNumber - 1];

    public static XGraphics OpenGraphics(PdfDocument document, SpecialField field)
        => XGraphics.FromPdfPage(GetPage(document, field), XGraphicsPdfPageOptions.Append);

    public static PdfRectangle GetPdfRectangle(PdfDocument document, SpecialField field, SizeF size)
    {
        // Position is top-down, while PDF rectangles are bottom-up. Example: page height 842, Y
        // 100, height 20 gives bottom 722.
        var bottom = GetPage(document, field).Height.Point - field.Position.Y - size.Height;
        return new PdfRectangle(new XRect(field.Position.X, bottom, size.Width, size.Height));
    }
}
