/*
 * Implements the Windows side of the platform helper. It reports platform folders and capability
 * flags, and builds a device identifier from hardware values. It scans font files for typefaces
 * that can render a given text and renders single PDF pages to bitmaps. It also turns XFA forms
 * into flattened PDFs. Font lookup runs directory to file, and a failure in one file is logged and
 * skipped. XFA flattening first tries the library's in-memory XFA flattening, then falls back to
 * converting the form to AcroForm through a viewer control on temp files and flattening those
 * fields, with temp files removed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media;
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.PlatformSpecific;
using DeviceId;
using DeviceId.Windows.Wmi;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Xfa;
using Syncfusion.Windows.PdfViewer;

namespace BulkPDF_Business_Windows_Core
{
    public class SpecificPlatformHelper : BasicPlatformHelper
    {
        public override string PlatformName => "Windows";


        /// <summary>
        ///     Path to the data directory where files can be stored, that will not be deleted if the application updates. This
        ///     directory variies from platform to platform.
        /// </summary>
        public override string ApplicationDataDirectoryPath => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public override string FontsDirectoryPath => Environment.GetFolderPath(Environment.SpecialFolder.Fonts);


        /// <summary>
        /// Both capability flags are constant true on this platform.
        /// </summary>
        public override bool IsOleDbSupported => true;

        public override bool IsXfaToAcroFormConversionSupported => true;


        public override string GetDeviceId()
        {
            Logging.Step();
            // The identifier is the string form of a DeviceIdBuilder given only the processor ID
            // and the motherboard serial number on Windows.
            return new DeviceIdBuilder()
                .OnWindows(windows => windows
                    .AddProcessorId()
                    .AddMotherboardSerialNumber()
                )
                .ToString();
        }

        /// <summary>
        ///     Returns the found fonts in the specified directory.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="compatibleText"></param>
        /// <param name="originType"></param>
        /// <returns></returns>
        public override IReadOnlyList<CustomFont> GetFontsInDirectory(string directoryPath, string compatibleText, CustomFontOriginType originType)
        {
            var fonts = new List<CustomFont>();
            // A blank, null or nonexistent directory gives an empty list instead of an exception.
            if (string.IsNullOrWhiteSpace(directoryPath) || !Directory.Exists(directoryPath))
                return fonts;
            // Directory.GetFiles without a search option lists only the top-level files, so
            // subfolders are not scanned.
            foreach (var filePath in Directory.GetFiles(directoryPath))
            {
                // If GetFontsFromFile throws, it has not returned a list yet, so nothing from that
                // file is added and the scan moves on to the next file.
                StaticHelperCore.TryCatchLogAndIgnore(() =>
                {
                    foreach (var found in GetFontsFromFile(filePath, compatibleText, originType))
                        fonts.Add(found);
                });
            }

            return fonts;
        }

        /// <summary>
        ///     Returns the found fonts in the specified file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="compatibleText"></param>
        /// <param name="originType"></param>
        /// <returns></returns>
        public override IReadOnlyList<CustomFont> GetFontsFromFile(string filePath, string compatibleText, CustomFontOriginType originType)
        {
            var fonts = new List<CustomFont>();

            // A missing file gives an empty list.
            if (!File.Exists(filePath))
                return fonts;

            // One file can yield several font families, and each family can have several
            // typefaces, so both levels are looped.
            foreach (var fontFamily in Fonts.GetFontFamilies(filePath))
            {
                // Keeps the text after the first '#', so a Source ending in "#Arial" gives
                // "Arial". With no '#', IndexOf returns -1, the start becomes 0 and the whole
                // Source is kept.
                var internalName = fontFamily.Source.Substring(fontFamily.Source.IndexOf("#", StringComparison.Ordinal) + 1);
                foreach (var typeface in fontFamily.GetTypefaces())
                {
                    // The boolean result is ignored. When no glyph typeface is available,
                    // glyphTypeface stays null and every character below counts as unsupported.
                    typeface.TryGetGlyphTypeface(out var glyphTypeface);
                    var containsCharacters = true;
                    // An empty compatibleText never enters the loop, so containsCharacters stays
                    // true and every typeface matches, even one with a null glyphTypeface.
                    foreach (var character in compatibleText)
                    {
                        // Each UTF-16 code unit is looked up separately in the glyph map.
                        var currentChar = Convert.ToUInt16(character);

                        if (glyphTypeface != null)
                        {
                            if (glyphTypeface.CharacterToGlyphMap.TryGetValue(currentChar, out _))
                                continue;
                        }

                        //Character not found in fonts character map.  Font does not support this character.
                        containsCharacters = false;
                        break;
                    }

                    if (containsCharacters)
                    {
                        // Only one entry is kept per file path: the first matching typeface wins,
                        // and later matching families or typefaces in the same file are skipped.
                        if(fonts.Any(x => x.Path == filePath))
                            continue;
                        fonts.Add(new CustomFont(fontFamily.Source, filePath, internalName, 8, originType));
                    }
                }
            }

            return fonts;
        }

        /// <summary>
        ///     Returns the bitmap image of the specified PDF file page with page number starting at 1.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="pageIndex"></param>
        /// <param name="password"></param>
        /// <param name="imageScaleFactor"></param>
        /// <returns></returns>
        public override Bitmap ExportPdfPageAsImage(string filePath, int pageIndex, string password = null, float imageScaleFactor = 1)
        {
            // The caller passes a 1-based page number and the library wants 0-based, so page 1
            // becomes index 0.
            pageIndex--;
            // The scale is clamped to at least 1, so 0.5 becomes 1 and the image is never smaller
            // than the page size.
            imageScaleFactor = Math.Max(1f, imageScaleFactor);
            var pdfBytes = File.ReadAllBytes(filePath);
            // Only null selects the constructor without a password; an empty string is still
            // passed as a password.
            using var loadedDocument = password == null ? new PdfLoadedDocument(pdfBytes) : new PdfLoadedDocument(pdfBytes, password);
            // For a 612 x 792 page and a factor of 2, CustomSize becomes 1224 x 1584.
            var pageSize = loadedDocument.Pages[pageIndex].Size;
            var settings = new ImageExportSettings
            {
                KeepAspectRatio = true,
                CustomSize = new SizeF(pageSize.Width * imageScaleFactor, pageSize.Height * imageScaleFactor)
            };
            return loadedDocument.ExportAsImage(pageIndex, settings);
        }

        public override bool TryConvertXfaFileToAcroForm(string inputFilePath, string outputFilePath)
        {
            string pdfCopyPath = null;
            PdfViewerControl viewerControl = null;

            try
            {
                // The viewer loads a temp copy, so the input file itself is only read by
                // File.Copy.
                pdfCopyPath = StaticHelperCore.GetNewTempPDFFilePath();
                File.Copy(inputFilePath, pdfCopyPath, overwrite: true);

                viewerControl = new PdfViewerControl();
                viewerControl.Load(pdfCopyPath);
                viewerControl.Save(outputFilePath);

                // Polls up to 50 times at 100 ms, about 5 seconds, and returns true as soon as the
                // output exists and is no longer detected as XFA.
                for (var i = 0; i < 50; i++)
                {
                    if (File.Exists(outputFilePath) &&
                        !PDFSource.IsXFADocument(outputFilePath, null))
                    {
                        return true;
                    }

                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception exception)
            {
                // Any failure while copying, loading or saving returns false; the finally block
                // still unloads the viewer and deletes the copy.
                Logging.Debug(exception);
                Logging.Error(exception);
                return false;
            }
            finally
            {
                // Unloading and deleting are guarded separately, so one failing does not skip the
                // other or change the return value.
                StaticHelperCore.TryCatchLogAndIgnore(() =>
                {
                    viewerControl?.Unload();
                });

                StaticHelperCore.TryCatchLogAndIgnore(() =>
                {
                    if (pdfCopyPath != null && File.Exists(pdfCopyPath))
                        File.Delete(pdfCopyPath);
                });
            }

            // After the polling ends, a last check decides the result, so output that appears just
            // after the final wait still counts as success.
            return File.Exists(outputFilePath) &&
                   !PDFSource.IsXFADocument(outputFilePath, null);
        }

        public override bool TryFlattenXfaDocument(byte[] pdfBinary, string password, out byte[] flattenedPdfBinary)
        {
            flattenedPdfBinary = null;

            // The direct exception is kept and logged only if the fallback also fails; if the
            // fallback succeeds, the direct failure leaves just the warning.
            if (TryFlattenXfaDocumentDirectly(pdfBinary, password, out flattenedPdfBinary, out var directFlattenException))
                return true;

            Logging.Warning("Native XFA flattening failed. Trying XFA to AcroForm conversion fallback.");

            // The fallback gets only the bytes; no password is passed to it.
            if (TryFlattenXfaDocumentByConvertingToAcroForm(pdfBinary, out flattenedPdfBinary))
                return true;

            if (directFlattenException != null)
            {
                Logging.Debug(directFlattenException);
                Logging.Error(directFlattenException);
            }

            return false;
        }

        /// <summary>
        /// Works entirely in memory and reports its failure through the out exception instead of
        /// logging it, leaving logging to the caller.
        /// </summary>
        private static bool TryFlattenXfaDocumentDirectly(byte[] pdfBinary, string password, out byte[] flattenedPdfBinary, out Exception exception)
        {
            flattenedPdfBinary = null;
            exception = null;

            try
            {
                using (var inputStream = new MemoryStream(pdfBinary))
                {
                    var document = password == null
                        ? new PdfLoadedXfaDocument(inputStream)
                        : new PdfLoadedXfaDocument(inputStream, password);

                    // Flatten must be set before Save for the saved output to be flattened.
                    document.Flatten = true;

                    using (var outputStream = new MemoryStream())
                    {
                        try
                        {
                            document.Save(outputStream);
                        }
                        finally
                        {
                            // Close runs even when Save throws, and the exception then reaches the
                            // outer catch, which returns false.
                            document.Close();
                        }
                        flattenedPdfBinary = outputStream.ToArray();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        private bool TryFlattenXfaDocumentByConvertingToAcroForm(byte[] pdfBinary, out byte[] flattenedPdfBinary)
        {
            flattenedPdfBinary = null;

            // Both temp paths are created up front so the finally block can remove whichever files
            // were written.
            var xfaFilePath = StaticHelperCore.GetNewTempPDFFilePath();
            var acroFormFilePath = StaticHelperCore.GetNewTempPDFFilePath();

            try
            {
                File.WriteAllBytes(xfaFilePath, pdfBinary);

                // A failed conversion returns false here, and the finally block still deletes both
                // temp files.
                if (!TryConvertXfaFileToAcroForm(xfaFilePath, acroFormFilePath))
                    return false;

                var convertedPdfBinary = File.ReadAllBytes(acroFormFilePath);

                using (var loadedDocument = new PdfLoadedDocument(convertedPdfBinary))
                {
                    // Fields are flattened only when the converted form has any; otherwise the
                    // document is re-saved unchanged.
                    if (loadedDocument.Form != null && loadedDocument.Form.Fields.Count > 0)
                        loadedDocument.Form.Flatten = true;

                    using (var outputStream = new MemoryStream())
                    {
                        loadedDocument.Save(outputStream);
                        flattenedPdfBinary = outputStream.ToArray();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Debug(ex);
                Logging.Error(ex);
                return false;
            }
            finally
            {
                // Each deletion is guarded on its own, so a locked file does not block the other
                // deletion or replace the method's result.
                StaticHelperCore.TryCatchLogAndIgnore(() =>
                {
                    if (File.Exists(xfaFilePath))
                        File.Delete(xfaFilePath);
                });

                StaticHelperCore.TryCatchLogAndIgnore(() =>
                {
                    if (File.Exists(acroFormFilePath))
                        File.Delete(acroFormFilePath);
                });
            }
        }
    }
}
