/*
 * Fills the configured PDF once for each selected data row and saves each result as its own file.
 * FillPDFAndSave clears old field errors and then hands ProcessRows a path builder and a per-row
 * action. ProcessRows walks the row indexes and catches each row's failure, so one bad row does
 * not stop the rest. FillPDF checks every value before it opens the document. It then writes the
 * form values, special fields, demo mark, encryption and signatures, in that order, and saves the
 * file.
 */
using BulkPDF_Business_Core.Classes;
using BulkPDF_Business_Core.Configuration;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.DocumentClasses.Security;
using BulkPDF_Business_Core.FilenameGenerator;
using BulkPDF_Business_Core.License;
using BulkPDF_Business_Core.PlatformSpecific.PlatformServices;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BulkPDF_Business_Core.DocumentClasses;

public static partial class DocumentFillerService
{
    private const string DemoMark = "BulkPDF Business Demo";

    public static void FillPDFAndSave(
        Configuration20211011 configuration,
        Action<int, int, string>? progressCallback,
        Func<bool>? shouldCancelCallback,
        Action<int>? numberCallback = null,
        Action<string>? processCallback = null,
        bool mayOpenOutputDirectory = true,
        Action<ProcessedFilesInformation>? info = null)
    {
        Logging.Step();
        // Clears error flags left by a previous run, so that only fields failing in this run end
        // up marked.
        foreach (var field in configuration.NormalFields.Concat<Field>(configuration.SpecialFields))
            field.ErrorOccured = false;

        // The action also reports each written file to processCallback, but only after FillPDF has
        // saved it without throwing.
        ProcessRows(configuration, progressCallback, shouldCancelCallback, numberCallback, info, GetPdfFilePath, (rowIndex, filePath) =>
        {
            FillPDF(configuration, rowIndex, filePath);
            processCallback?.Invoke(filePath);
        });

        // The output folder opens only when the caller allows it and the ini setting asks for it.
        if (mayOpenOutputDirectory && IniConfiguration.Instance.OpenOutputDirectoryAfterProcessEnd)
            PlatformHelper.TryOpenFileOrUrl(configuration.OutputPath);
    }

    /// <summary>
    /// When no filename generator is configured, a default PartsFilenameGenerator names the file,
    /// which is then placed in the output folder.
    /// </summary>
    private static string GetPdfFilePath(Configuration20211011 configuration, int rowIndex)
        => Path.Combine(configuration.OutputPath, (configuration.FilenameGenerator ?? new PartsFilenameGenerator()).GetFilename(configuration, rowIndex));

    private static void ProcessRows(
        Configuration20211011 configuration,
        Action<int, int, string>? progressCallback,
        Func<bool>? shouldCancelCallback,
        Action<int>? numberCallback,
        Action<ProcessedFilesInformation>? info,
        Func<Configuration20211011, int, string> getFilePath,
        Action<int, string> processRow)
    {
        // An explicit row selection wins and is sorted ascending. Otherwise index 0 is left out:
        // for example, 5 usable rows give indexes 1 to 4.
        var rowIndexes = configuration.RowIndexesWhichShouldBePrinted.Count > 0
            ? configuration.RowIndexesWhichShouldBePrinted.Order().ToList()
            : Enumerable.Range(1, configuration.DataSource!.GetNumberOfUseableRows(configuration.SelectedTableName!) - 1).ToList();
        // The total is reported once, before any row is processed.
        numberCallback?.Invoke(rowIndexes.Count);
        // Cancellation is checked before each row, so a row already under way finishes. Rows
        // skipped by cancelling get neither info nor progress.
        for (var i = 0; i < rowIndexes.Count && shouldCancelCallback?.Invoke() != true; i++)
        {
            var result = new ProcessedFilesInformation { RowID = rowIndexes[i] };
            try
            {
                result.File = getFilePath(configuration, result.RowID);
                processRow(result.RowID, result.File);
                result.Succeed = true;
            }
            catch (Exception exception)
            {
                // If getFilePath itself threw, result.File is still unset, so the progress call
                // below passes no file name.
                Logging.Error(exception, $"Row {result.RowID}");
                result.Message = exception.Message;
            }

            // Info and progress go out for every attempted row, failed ones included. Progress
            // counts from 1: the third row gives (3, total, name).
            info?.Invoke(result);
            progressCallback?.Invoke(i + 1, rowIndexes.Count, Path.GetFileName(result.File));
        }
    }

    private static void FillPDF(Configuration20211011 configuration, int rowIndex, string filePath)
    {
        var values = new List<(NormalField Field, string Value)>();
        // Only edited fields get a value; all others keep what the source PDF holds.
        foreach (var field in configuration.NormalFields.Where(x => x.HasBeenEdited))
        {
            // The value is read before the check so that it can appear in the error message.
            var value = field.FieldSetableOptions.ValueSource.GetValue(configuration, rowIndex);
            // The first unusable value throws before the document is opened, so no file is written
            // for this row and ProcessRows records the message.
            if (!field.IsTheNewValueUseableCheck(configuration, rowIndex))
            {
                field.ErrorOccured = true;
                throw new InvalidOperationException($"The value \"{value}\" cannot be used for the {field.FieldType} field \"{field.Name}\".");
            }

            values.Add((field, value));
        }

        // Every special field is also checked before anything is written, with the same effect on
        // failure.
        foreach (var specialField in configuration.SpecialFields.Where(x => !x.IsTheNewValueUseableCheck(configuration, rowIndex)))
        {
            specialField.ErrorOccured = true;
            throw new InvalidOperationException($"The value \"{specialField.ValueSource.GetValue(configuration, rowIndex)}\" cannot be used for the {specialField.FieldType} field \"{specialField.Description}\".");
        }

        var pdfSource = configuration.PDFSource ?? throw new InvalidOperationException("No PDF source is configured.");
        using var document = pdfSource.Open(PdfDocumentOpenMode.Modify);
        pdfSource.Fill(document, values);
        // Special fields are applied after the form values have been filled in.
        foreach (var specialField in configuration.SpecialFields)
            specialField.ApplyToDocument(document, configuration, rowIndex);
        if (LicenseManager.Instance.IsDemo)
            DrawDemoMark(document);
        // Encryption settings and signatures come after every content change and directly before
        // the save.
        Encrypt(document, configuration, rowIndex);
        foreach (var signatureField in configuration.NormalFields.OfType<SignatureField>().Where(x => !string.IsNullOrEmpty(x.SignaturFilePath)))
            signatureField.ApplyToDocument(document);
        document.Save(filePath);
    }

    private static void DrawDemoMark(PdfDocument document)
    {
        var font = PdfFonts.Get(null, 24);
        foreach (var page in document.Pages)
        {
            using var graphics = XGraphics.FromPdfPage(page);
            // The mark is drawn in red, centred at the bottom of a rectangle the size of each
            // page.
            graphics.DrawString(DemoMark, font, XBrushes.Red, new XRect(0, 0, page.Width.Point, page.Height.Point), XStringFormats.BottomCenter);
        }
    }

    private static void Encrypt(PdfDocument document, Configuration20211011 configuration, int rowIndex)
    {
        var userPassword = configuration.PasswordProtection.GetValue(configuration, rowIndex);
        var ownerPassword = configuration.OwnerPasswordProtection.GetValue(configuration, rowIndex);
        // When both passwords are empty, no encryption is applied and the permission flags are
        // ignored.
        if (userPassword.Length == 0 && ownerPassword.Length == 0)
            return;

        var security = document.SecuritySettings;
        if (userPassword.Length > 0)
            security.UserPassword = userPassword;
        // Without an owner password, the user password also serves as owner password: user "abc"
        // and owner "" give "abc" for both.
        security.OwnerPassword = ownerPassword.Length > 0 ? ownerPassword : userPassword;
        // Each permission is granted only if its flag is present; any permission that is not
        // listed is denied.
        var permissions = configuration.PermissionsFlags;
        security.PermitPrint = permissions.Contains(PdfPermissionFlag.Print);
        security.PermitFullQualityPrint = permissions.Contains(PdfPermissionFlag.FullQualityPrint);
        security.PermitModifyDocument = permissions.Contains(PdfPermissionFlag.ModifyDocument);
        security.PermitExtractContent = permissions.Contains(PdfPermissionFlag.ExtractContent);
        security.PermitAnnotations = permissions.Contains(PdfPermissionFlag.Annotations);
        security.PermitFormsFill = permissions.Contains(PdfPermissionFlag.FormFill);
        security.PermitAssembleDocument = permissions.Contains(PdfPermissionFlag.AssembleDocument);
    }
}
