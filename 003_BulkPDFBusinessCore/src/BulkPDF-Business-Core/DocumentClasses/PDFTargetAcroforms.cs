/*
 * Saves a copy of a form PDF in which each field widget is labelled with its full name in small
 * blue text. Widgets of the named field are also outlined in red with a translucent fill, so a
 * user can see which control a name refers to.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BulkPDF_Business_Core.DocumentClasses;

public static class PDFTargetAcroforms
{
    public static void AddControlNameAnnotationsToAllControls(string sourceFilePath, string targetFilePath, string fieldName)
    {
        using var document = PdfReader.Open(sourceFilePath, PdfDocumentOpenMode.Modify);
        // Maps each widget dictionary to its field name; a widget reached twice keeps its first
        // name.
        var widgetNames = PDFSourceAcroforms.GetFormFields(document)
            .SelectMany(x => PDFSourceAcroforms.GetWidgets(x.Field).Select(widget => (Widget: widget, x.Name)))
            .DistinctBy(x => x.Widget)
            .ToDictionary(x => x.Widget, x => x.Name);
        var font = PdfFonts.Get(null, 6);
        foreach (var page in document.Pages)
        {
            var annotations = page.Elements.GetArray("/Annots");
            // Non-dictionary entries become null and are skipped below.
            var widgets = annotations == null ? [] : Enumerable.Range(0, annotations.Elements.Count).Select(annotations.Elements.GetDictionary).ToList();
            using var graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            foreach (var widget in widgets)
            {
                if (widget == null || !widgetNames.TryGetValue(widget, out var name))
                    continue;
                var rectangle = widget.Elements.GetRectangle("/Rect");
                // Converts the bottom-up /Rect to top-down drawing coordinates. Example: page
                // height 842, Y2 700 gives top 142.
                var box = new XRect(rectangle.X1, page.Height.Point - rectangle.Y2, rectangle.Width, rectangle.Height);
                if (name == fieldName)
                    graphics.DrawRectangle(new XPen(XColors.Red, 2), new XSolidBrush(XColor.FromArgb(80, 255, 0, 0)), box);
                // BottomLeft alignment at the box's top-left corner puts the label just above the
                // widget.
                graphics.DrawString(name, font, XBrushes.Blue, box.TopLeft, XStringFormats.BottomLeft);
            }
        }

        document.Save(targetFilePath);
    }
}
