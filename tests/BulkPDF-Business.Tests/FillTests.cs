/*
 * Drives the whole fill path of a client session on generated AcroForm and XFA forms, and checks
 * the written PDFs by reading them back with PDFsharp. TestForms.CreateSession returns a session
 * whose form fields and data rows come from the anonymous row objects. FillAsync or
 * GeneratePdfForRowAsync then writes BulkPDF_<row>.pdf into the out folder unless a filename
 * generator is set. Some tests change the configuration of the same session between fills, so the
 * order of steps inside a test matters.
 */
using System.Reflection;
using System.Runtime.Loader;
using System.Xml.Linq;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.DataSource;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.FilenameGenerator;
using BulkPDF_Business_Core.PlatformSpecific.PlatformServices;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.WPFonts;

namespace BulkPDF_Business.Tests;

public class FillTests
{
    /// <summary>
    /// Shared with the other test classes. Each property name matches a field of the generated
    /// form, and Agree is text that the check box has to convert.
    /// </summary>
    internal static readonly object[] Rows =
    [
        new { Name = "Ann", Agree = "true", Color = "Red", Size = "S", City = "Berlin" },
        new { Name = "Bob", Agree = "false", Color = "Green", Size = "M", City = "Paris" },
        new { Name = "Cid", Agree = "true", Color = "Blue", Size = "L", City = "Lyon" }
    ];

    /// <summary>
    /// The values read back for each row, in field order: true and false on the check box come back
    /// as Yes and Off, and every other field keeps the row's text.
    /// </summary>
    private static readonly string[][] Expected =
    [
        ["Ann", "Yes", "Red", "S", "Berlin"],
        ["Bob", "Off", "Green", "M", "Paris"],
        ["Cid", "Yes", "Blue", "L", "Lyon"]
    ];

    [Fact]
    public async Task FillWritesEachRowsValuesAndHonoursNamesSelectionProtectionAndPassword()
    {
        var folder = TestEnvironment.NewFolder();
        var session = TestForms.CreateSession(folder, Rows);
        Assert.Equal(
            ["Name:Text box", "Agree:Check box", "Color:Radio button", "Size:List box", "City:Combo box"],
            session.Configuration!.NormalFields.Select(x => x.Name + ":" + x.FieldType));
        // Radio options and list entries are expected in the order the form declares them.
        Assert.Equal(["Red", "Green", "Blue"], ((RadioButtonField)session.Configuration.NormalFields[2]).Options);
        Assert.Equal(["S", "M", "L"], ((ListBoxField)session.Configuration.NormalFields[3]).GivenDefaultValues);

        await session.FillAsync();

        // RowID is 1-based, so three successful rows give 1, 2 and 3.
        Assert.Equal([1, 2, 3], session.ProcessedPdfFiles.Where(x => x.Succeed).Select(x => x.RowID));
        for (var row = 1; row <= 3; row++)
        {
            var values = TestForms.ReadValues(Path.Combine(folder, "out", $"BulkPDF_{row}.pdf"));
            Assert.Equal(Expected[row - 1], new[] { "Name", "Agree", "Color", "Size", "City" }.Select(x => values[x]));
        }

        var configuration = session.Configuration;
        // Files are named from the Name column only, so row 1 becomes Ann.pdf.
        configuration.FilenameGenerator = new PartsFilenameGenerator { Parts = [new() { PartType = FilenamePartType.DataSource, Data = "Name" }] };
        // Only rows 1 and 3 are printed, so no Bob.pdf may appear in the new folder.
        configuration.RowIndexesWhichShouldBePrinted = [1, 3];
        configuration.NormalFields[0].FieldSetableOptions.WriteProtection = true;
        configuration.PasswordProtection.Constant = "secret";
        // A fresh folder keeps this fill's files apart from the default-named files of the first
        // fill.
        session.SetOutputFolder(Path.Combine(folder, "named"));

        await session.FillAsync();

        Assert.Equal(["Ann.pdf", "Cid.pdf"], Directory.GetFiles(Path.Combine(folder, "named")).Select(Path.GetFileName).Order());
        var protectedFile = Path.Combine(folder, "named", "Cid.pdf");
        // Without the password the file cannot be opened, and both the test reader and
        // PDFSourceAcroforms have to pass the password through.
        Assert.Throws<PdfReaderException>(() => TestForms.ReadValues(protectedFile));
        Assert.Equal("Cid", TestForms.ReadValues(protectedFile, "secret")["Name"]);
        Assert.Equal("Cid", new PDFSourceAcroforms { SourceFilePath = protectedFile, Password = "secret" }.GetFields()[0].CurrentValue);
        Assert.Throws<PdfReaderException>(() => new PDFSourceAcroforms { SourceFilePath = protectedFile, Password = "wrong" }.GetFields());
        using var document = PdfReader.Open(protectedFile, "secret", PdfDocumentOpenMode.Import);
        // Only the Name field was set to write protection, so City must stay editable.
        Assert.True(document.AcroForm!.Fields["Name"]!.ReadOnly);
        Assert.False(document.AcroForm.Fields["City"]!.ReadOnly);
    }

    // PDFsharp's font settings are process-wide: the lookup and the fill run on fresh copies of the assemblies.
    [Fact]
    public void FontLookupBeforeTheFirstFillLeavesTheFillWorking()
    {
        var tests = new IsolatedLoadContext().LoadFromAssemblyPath(typeof(FillTests).Assembly.Location);
        // The method is looked up by name on the reloaded copy of this type and invoked as a
        // static method; its string result crosses back to this context unchanged.
        var lookUpFontsThenFill = tests.GetType(typeof(FillTests).FullName!)!.GetMethod(nameof(LookUpFontsThenFill))!;
        Assert.Equal("Ann", lookUpFontsThenFill.Invoke(null, [TestEnvironment.NewFolder()]));
    }

    /// <summary>
    /// Public so that reflection can find it. It writes a font file and looks fonts up from it
    /// before any fill, then fills one row and returns the Name read back. The Succeed assertion
    /// carries the row's message, so a failure shows its cause.
    /// </summary>
    public static string LookUpFontsThenFill(string folder)
    {
        var fontPath = Path.Combine(folder, "font.ttf");
        File.WriteAllBytes(fontPath, FontDataHelper.SegoeWP);
        Assert.NotEmpty(PlatformHelper.Current.GetFontsFromFile(fontPath, "Ann", CustomFontOriginType.User));
        var session = TestForms.CreateSession(folder, Rows[0]);
        session.FillAsync().GetAwaiter().GetResult();
        Assert.True(session.ProcessedPdfFiles[0].Succeed, session.ProcessedPdfFiles[0].Message);
        return TestForms.ReadValues(Path.Combine(folder, "out", "BulkPDF_1.pdf"))["Name"];
    }

    [Fact]
    public async Task GeneratePdfForRowWritesOnlyThatRow()
    {
        var folder = TestEnvironment.NewFolder();
        var session = TestForms.CreateSession(folder, Rows);

        // Only row 2 is generated, so the output folder must hold exactly BulkPDF_2.pdf, with Bob
        // in it.
        var result = await session.GeneratePdfForRowAsync(2);

        Assert.True(result.Succeed);
        Assert.Equal([Path.Combine(folder, "out", "BulkPDF_2.pdf")], Directory.GetFiles(Path.Combine(folder, "out")));
        Assert.Equal("Bob", TestForms.ReadValues(result.File)["Name"]);
    }

    [Fact]
    public async Task UnusableValueIsReportedAndFailsOnlyItsRow()
    {
        var folder = TestEnvironment.NewFolder();
        // The second row carries Agree = maybe, a value the check box cannot take.
        var session = TestForms.CreateSession(folder, Rows[0], new { Name = "Bob", Agree = "maybe", Color = "Green", Size = "M", City = "Paris" });

        // The troubleshooting service finds the bad value before filling, and exactly one error
        // row is expected.
        var error = Assert.Single(new DefaultTroubleshootingService().GetErrorRows(session.Configuration!));
        Assert.Equal(("Agree", "maybe"), (error.Field, error.Value));

        // The fill goes on past the bad row: row 1 succeeds, while row 2 fails with the value in
        // its message, flags the Agree field and leaves no file.
        await session.FillAsync();

        var results = session.ProcessedPdfFiles;
        Assert.True(results[0].Succeed);
        Assert.False(results[1].Succeed);
        Assert.Contains("maybe", results[1].Message);
        Assert.True(session.Configuration!.NormalFields.Single(x => x.Name == "Agree").ErrorOccured);
        Assert.False(File.Exists(Path.Combine(folder, "out", "BulkPDF_2.pdf")));
    }

    [Fact]
    public async Task PreviewServiceMakesCopiesPreviewAndHighlightList()
    {
        var folder = TestEnvironment.NewFolder();
        var session = TestForms.CreateSession(folder, Rows);
        var configuration = session.Configuration!;
        var service = new DefaultPdfPreviewService();
        var sourcePath = configuration.PDFSource!.SourceFilePath;

        // The base preview copy must be byte-identical to the source PDF.
        Assert.Equal(File.ReadAllBytes(sourcePath), File.ReadAllBytes(await service.CreateBasePreviewCopyAsync(configuration, null)));
        // The highlighted preview for City keeps the same field names, but the file grows.
        var labelled = await service.CreateHighlightedPreviewAsync(configuration, null, "City", false);
        Assert.Equal(TestForms.ReadValues(sourcePath).Keys, TestForms.ReadValues(labelled).Keys);
        Assert.True(new FileInfo(labelled).Length > new FileInfo(sourcePath).Length);
        // The preview of row 3 must be filled with Cid.
        Assert.Equal("Cid", TestForms.ReadValues(await service.GeneratePreviewAsync(configuration, 3))["Name"]);
        Assert.Equal(["Name", "Agree", "Color", "Size", "City"], service.GetHighlightFields(configuration));
    }

    [Fact]
    public async Task XfaFormIsReadAndFilledThroughItsDatasets()
    {
        var folder = TestEnvironment.NewFolder();
        var formPath = TestForms.CreateXfaForm(Path.Combine(folder, "xfa.pdf"));
        var session = TestForms.CreateSession(folder, new { Name = "Ann", Agree = "true" }, new { Name = "Bob", Agree = "false" });

        // IsXFADocument must tell the XFA form apart from the session's own AcroForm form.
        Assert.True(PDFSource.IsXFADocument(formPath, null));
        Assert.False(PDFSource.IsXFADocument(session.Configuration!.PDFSource!.SourceFilePath, null));
        // After the PDF source is replaced, the fields come from the XFA form with their full
        // names and current values, and each field needs its data column set again.
        session.ReplacePdfSource(new PDFSourceXFA { SourceFilePath = formPath });
        session.SetOutputFolder(Path.Combine(folder, "out"));
        var fields = session.Configuration.NormalFields;
        Assert.Equal(["form1.Name:Text box:old", "form1.Agree:Check box:False"], fields.Select(x => $"{x.Name}:{x.FieldType}:{x.CurrentValue}"));
        fields[0].FieldSetableOptions.ValueSource.DataSource = "Name";
        fields[1].FieldSetableOptions.ValueSource.DataSource = "Agree";

        await session.FillAsync();

        for (var row = 1; row <= 2; row++)
        {
            using var document = PdfReader.Open(Path.Combine(folder, "out", $"BulkPDF_{row}.pdf"), PdfDocumentOpenMode.Import);
            // Here /XFA is an array, and the dictionary at index 3 is read as the datasets packet;
            // its form1 node holds the written values.
            var datasets = document.Internals.Catalog.Elements.GetDictionary("/AcroForm")!.Elements.GetArray("/XFA")!.Elements.GetDictionary(3)!;
            var data = XElement.Parse(System.Text.Encoding.UTF8.GetString(datasets.Stream.UnfilteredValue)).Descendants("form1").Single();
            // Check box values appear as 1 and 0 in the datasets, so row 1 reads Ann1 and row 2
            // reads Bob0.
            Assert.Equal(row == 1 ? "Ann1" : "Bob0", data.Element("Name")!.Value + data.Element("Agree")!.Value);
        }

        // With asOneStream the form's /XFA is a single stream. Only Name is mapped here, and its
        // filled text must appear in that stream.
        session.ReplacePdfSource(new PDFSourceXFA { SourceFilePath = TestForms.CreateXfaForm(Path.Combine(folder, "xdp.pdf"), asOneStream: true) });
        session.Configuration.NormalFields[0].FieldSetableOptions.ValueSource.DataSource = "Name";
        session.SetOutputFolder(Path.Combine(folder, "xdp"));
        await session.FillAsync();
        using var xdp = PdfReader.Open(Path.Combine(folder, "xdp", "BulkPDF_1.pdf"), PdfDocumentOpenMode.Import);
        Assert.Contains("<Name>Ann</Name>", System.Text.Encoding.UTF8.GetString(xdp.Internals.Catalog.Elements.GetDictionary("/AcroForm")!.Elements.GetDictionary("/XFA")!.Stream.UnfilteredValue));
    }

    /// <summary>
    /// Resolves each dependency from the test's output folder, so the reloaded assemblies get their
    /// own copies. Returning null for a missing file leaves that assembly to the default context.
    /// </summary>
    private sealed class IsolatedLoadContext() : AssemblyLoadContext(nameof(IsolatedLoadContext))
    {
        protected override Assembly? Load(AssemblyName assemblyName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }
}
