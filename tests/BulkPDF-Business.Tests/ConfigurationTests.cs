/*
 * Checks that a configuration edited through the field editors serializes identically after a save
 * and load, both without a password and with one, and that a wrong password fails to load. It also
 * checks that missing files raise FileCouldNotBeLoadedException carrying the missing path, which
 * DefaultFileLoadRecoveryService maps to a data-source or PDF kind. FakeEditorSupport gives the
 * editors no fonts, and its file pickers return null.
 */
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;
using BulkPDF_Business_Core.Configuration;
using BulkPDF_Business_Core.CustomExceptions;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.DocumentClasses.Security;
using BulkPDF_Business_Core.FilenameGenerator;

namespace BulkPDF_Business.Tests;

public class ConfigurationTests
{
    [Fact]
    public void EditedConfigurationSurvivesSaveAndLoadAlsoEncrypted()
    {
        var folder = TestEnvironment.NewFolder();
        // The session is built in the folder from one data row with Name, Agree and Date columns.
        var session = TestForms.CreateSession(folder, new { Name = "Ada", Agree = "true", Date = "2024-03-01" });
        var configuration = session.Configuration!;
        var support = new FakeEditorSupport();
        var text = (NormalFieldTextEditorViewModel)PdfFieldEditorFactory.CreateNormalFieldEditor(
            configuration.NormalFields.Single(x => x.Name == "Name"), ["Name", "Date"], false, support);
        text.ValueSource.DataSource = "Date";
        text.ValueSource.DateTimeFormatString = "dd.MM.yyyy";
        // Index 2 of the alignment list is expected to be Right, as the assertion further down
        // checks.
        text.SelectedTextAlignment = text.TextAlignments[2];
        text.WriteProtection = true;
        // An ARGB string with alpha; its exact text must survive both loads.
        text.SelectFont.FontColorText = "#FF102030";
        var checkBox = (NormalFieldCheckBoxEditorViewModel)PdfFieldEditorFactory.CreateNormalFieldEditor(
            configuration.NormalFields.Single(x => x.Name == "Agree"), [], false, support);
        checkBox.IsConstantSelected = true;
        checkBox.OverwriteValue = true;
        // The QR barcode is added to the special fields before its editor is created.
        var qrCode = new QRBarcode { Description = "Code" };
        configuration.SpecialFields.Add(qrCode);
        var barcode = (SpecialFieldBidimensionalBarcodeEditorViewModel)PdfFieldEditorFactory.CreateSpecialFieldEditor(qrCode, [], false, support);
        barcode.XPositionText = "12.5";
        // A Y size of "80" must come out as Size.Height 80.
        barcode.YSizeText = "80";
        barcode.SelectedErrorCorrectionLevel = "High";
        barcode.ValueSource.Constant = "42";
        configuration.PasswordProtection.Constant = "user";
        configuration.OwnerPasswordProtection.DataSource = "Name";
        configuration.PermissionsFlags.Add(PdfPermissionFlag.Print);
        configuration.FilenameGenerator = new PartsFilenameGenerator { Parts = [new() { PartType = FilenamePartType.DataSource, Data = "Name" }] };
        // The serialized text taken after all edits is the reference that both loads are compared
        // with.
        var expected = ConfigurationSerializer.Instance.Serialize(configuration);

        Assert.True(text.HasChanges && checkBox.HasChanges && barcode.HasChanges);
        Assert.Equal(TextAlignment.Right, configuration.NormalFields.Single(x => x.Name == "Name").FieldSetableOptions.TextAlignment);
        Assert.Equal("High", qrCode.ErrorCorrectionLevel.ToString());
        Assert.Equal(80, qrCode.Size.Height);
        // A null password concatenates as empty, giving "configuration.BulkPDF" for the plain file
        // and "secretconfiguration.BulkPDF" for the encrypted one.
        foreach (var password in new[] { null, "secret" })
        {
            var filePath = Path.Combine(folder, password + "configuration.BulkPDF");
            session.SaveConfiguration(filePath, password);
            var loaded = new BulkPdfClientSession();
            loaded.LoadConfiguration(filePath, password);
            Assert.Equal(expected, ConfigurationSerializer.Instance.Serialize(loaded.Configuration!));
            Assert.Equal("#FF102030", loaded.Configuration!.NormalFields.Single(x => x.Name == "Name").FieldSetableOptions.CustomFontColor!.ToString());
        }

        // Loading the encrypted file with the wrong password must throw.
        Assert.ThrowsAny<Exception>(() => new BulkPdfClientSession().LoadConfiguration(Path.Combine(folder, "secretconfiguration.BulkPDF"), "wrong"));
    }

    [Fact]
    public void MissingFilesOnLoadThrowTheExceptionOfTheirKind()
    {
        var folder = TestEnvironment.NewFolder();
        var session = TestForms.CreateSession(folder, new { Name = "Ada" });
        var filePath = Path.Combine(folder, "configuration.BulkPDF");
        session.SaveConfiguration(filePath);
        var recovery = new DefaultFileLoadRecoveryService();

        // Moving the data file makes the first load fail on the data source while the PDF still
        // exists.
        File.Move(Path.Combine(folder, "data.json"), Path.Combine(folder, "moved.json"));
        var spreadsheet = Assert.ThrowsAny<FileCouldNotBeLoadedException>(() => new BulkPdfClientSession().LoadConfiguration(filePath));
        // With both files now missing, the PDF is the one reported, so the PDF is checked before
        // the data source.
        File.Delete(Path.Combine(folder, "form.pdf"));
        var pdf = Assert.ThrowsAny<FileCouldNotBeLoadedException>(() => new BulkPdfClientSession().LoadConfiguration(filePath));

        Assert.Equal(FileLoadRecoverySourceKind.DataSource, recovery.GetSourceKind(spreadsheet));
        Assert.Equal(Path.Combine(folder, "data.json"), spreadsheet.FilePath);
        Assert.Equal(FileLoadRecoverySourceKind.Pdf, recovery.GetSourceKind(pdf));
        Assert.Equal(Path.Combine(folder, "form.pdf"), pdf.FilePath);
    }

}

/// <summary>
/// Editor support with no Windows fonts and empty font lists; each picker returns null.
/// </summary>
internal sealed class FakeEditorSupport : IPdfFieldEditorSupportService
{
    public bool SupportsWindowsFonts => false;

    public IReadOnlyList<CustomFont> GetFontsFromFile(string filePath) => [];

    public IReadOnlyList<CustomFont> GetIncludedFonts(string? compatibleText) => [];

    public IReadOnlyList<CustomFont> GetWindowsFonts(string? compatibleText) => [];

    public Task<string?> PickAttachmentFileAsync() => Task.FromResult<string?>(null);

    public Task<string?> PickCustomFontFileAsync() => Task.FromResult<string?>(null);

    public Task<string?> PickImageFileAsync() => Task.FromResult<string?>(null);

    public Task<string?> PickSignatureFileAsync() => Task.FromResult<string?>(null);
}
