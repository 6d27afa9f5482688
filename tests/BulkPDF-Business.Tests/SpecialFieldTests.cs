/*
 * Tests special fields end to end through BulkPdfClientSession. Each test writes a form and JSON
 * rows into a fresh temp folder, adds fields to session.Configuration, runs FillAsync, then
 * reopens the output with PdfSharp to check what was written. The first test also adds a signature
 * widget and a self-signed certificate, then checks the CMS signature over the byte ranges in the
 * output. The second checks that DefaultTroubleshootingService reports the values the fields
 * cannot take, and that those rows fail. The third fills two added text fields through their
 * editor view models.
 */
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;
using BulkPDF_Business_Core.DataSource;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.DocumentClasses.Fields.AdditionalNormalFields;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Barcode;

namespace BulkPDF_Business.Tests;

public class SpecialFieldTests
{
    /// <summary>
    /// PNG bytes written out as logo.png for the image field; the assertions only look for an
    /// /Image object, not at its pixels.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    [Fact]
    public async Task FillDrawsEachSpecialFieldWithTheRowsValueAndSigns()
    {
        var folder = TestEnvironment.NewFolder();
        var image = Path.Combine(folder, "logo.png");
        File.WriteAllBytes(image, Png);
        // Each row's attachment file is written before its row object is built, so the File column
        // names an existing file when the fill runs.
        var rows = new[] { 1, 2 }.Select(row =>
        {
            File.WriteAllText(Path.Combine(folder, $"file{row}.txt"), $"attachment {row}");
            // The cast to object makes ToArray yield an object[], so WriteJson receives it as its
            // params array with one element per row rather than as a single argument. The property
            // names become the columns Url, File, Code and Value.
            return (object)new { Url = $"https://example.com/{row}", File = Path.Combine(folder, $"file{row}.txt"), Code = $"CODE-{row}", Value = $"value {row}" };
        }).ToArray();
        var session = new BulkPdfClientSession();
        session.ReplaceDataSource(new JSON(TestForms.WriteJson(Path.Combine(folder, "data.json"), rows)));
        // CreateFormWithSignatureField adds one /Sig widget, which the Single call below expects
        // to find as the only SignatureField among NormalFields.
        session.ReplacePdfSource(new PDFSourceAcroforms { SourceFilePath = CreateFormWithSignatureField(folder) });
        session.SetOutputFolder(Path.Combine(folder, "out"));
        var configuration = session.Configuration!;
        // The image path is a constant, so both rows draw the same file, while the other fields
        // read per-row columns.
        configuration.SpecialFields.Add(new ImageField { Position = new PointF(300, 20), FieldSetableOptions = { ValueSource = { Constant = image } } });
        configuration.SpecialFields.Add(new HyperlinkField { Position = new PointF(300, 200), TextValueSource = { Constant = "Link" }, FieldSetableOptions = { ValueSource = { DataSource = "Url" } } });
        configuration.SpecialFields.Add(new AttachmentField { FieldSetableOptions = { ValueSource = { DataSource = "File" } } });
        configuration.SpecialFields.Add(new QRBarcode { Position = new PointF(50, 400), QuietZone = { All = 4 }, FieldSetableOptions = { ValueSource = { DataSource = "Code" } } });
        configuration.SpecialFields.Add(new UnidimensionalBarcode { Position = new PointF(300, 400), FieldSetableOptions = { ValueSource = { DataSource = "Code" } } });
        var added = new TextBoxField { Name = "Added", FieldSetableOptions = { ValueSource = { DataSource = "Value" }, WriteProtection = true } };
        configuration.SpecialFields.Add(new AdditionalNormalField { Position = new PointF(50, 600), NormalFieldImposter = added });
        var signature = configuration.NormalFields.OfType<SignatureField>().Single();
        // The password given to CreateCertificate must match the one set as SignaturPassword.
        signature.SignaturFilePath = CreateCertificate(Path.Combine(folder, "signer.pfx"), "pw");
        signature.SignaturPassword = "pw";

        await session.FillAsync();

        // Order() keeps the check independent of the order in which rows are processed.
        Assert.Equal([1, 2], session.ProcessedPdfFiles.Where(x => x.Succeed).Select(x => x.RowID).Order());
        foreach (var row in new[] { 1, 2 })
        {
            var path = Path.Combine(folder, "out", $"BulkPDF_{row}.pdf");
            using (var document = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                // All objects are scanned as one flat list, so each check only needs its object to
                // exist somewhere in the file.
                var objects = document.Internals.GetAllObjects().OfType<PdfDictionary>().ToList();
                Assert.Contains(objects, x => x.Elements.GetName("/Subtype") == "/Image");
                // Hyperlink: an action dictionary whose /URI carries this row's Url value.
                Assert.Contains(objects, x => x.Elements.GetDictionary("/A")?.Elements.GetString("/URI") == $"https://example.com/{row}");
                // Attachment: a /Filespec whose /F is the file name without its folder.
                Assert.Contains(objects, x => x.Elements.GetName("/Type") == "/Filespec" && x.Elements.GetString("/F") == $"file{row}.txt");
                // Page content may be split across several streams, so they are joined before
                // counting.
                var content = string.Concat(document.Pages[0].Contents.Elements.Select(x => ((PdfDictionary)((PdfReference)x).Value).Stream.ToString()));
                // Barcodes are drawn as filled rectangles ("re" then "f"), and more than 100 of
                // them shows the barcodes were drawn. The form's own check box marks live in
                // appearance streams, not in the page content, so they do not count here.
                Assert.True(Regex.Count(content, @" re\s+f") > 100);
                // Exactly one /Sig dictionary is expected in each output file.
                AssertSigned(File.ReadAllBytes(path), objects.Single(x => x.Elements.GetName("/Type") == "/Sig"));
            }

            // ReadValues opens the file again, after the using block has released the first
            // reader.
            Assert.Equal($"value {row}", TestForms.ReadValues(path)["Added"]);
        }
    }

    [Fact]
    public async Task ValuesASpecialFieldCannotTakeAreErrorRowsAndFailTheirRow()
    {
        var folder = TestEnvironment.NewFolder();
        var image = Path.Combine(folder, "logo.png");
        File.WriteAllBytes(image, Png);
        // missing.png is never written, so row 2's image path names no file.
        var missingImage = Path.Combine(folder, "missing.png");
        var session = new BulkPdfClientSession();
        // Row 1 holds values each field accepts; row 2 holds, for each field, the value the
        // assertions below expect to be rejected.
        session.ReplaceDataSource(new JSON(TestForms.WriteJson(Path.Combine(folder, "data.json"),
            new { Image = image, Code = "AB-12 $", Number = "0123" },
            new { Image = missingImage, Code = "ab_12", Number = "12A" })));
        session.ReplacePdfSource(new PDFSourceAcroforms { SourceFilePath = TestForms.CreateAcroForm(Path.Combine(folder, "form.pdf")) });
        session.SetOutputFolder(Path.Combine(folder, "out"));
        var configuration = session.Configuration!;
        configuration.SpecialFields.Add(new ImageField { Description = "Image", FieldSetableOptions = { ValueSource = { DataSource = "Image" } } });
        configuration.SpecialFields.Add(new UnidimensionalBarcode { Description = "Code", FieldSetableOptions = { ValueSource = { DataSource = "Code" } } });
        configuration.SpecialFields.Add(new QRBarcode { Description = "QR", InputMode = InputMode.NumericMode, FieldSetableOptions = { ValueSource = { DataSource = "Number" } } });

        // Runs before any fill. The expected result is one entry per rejected value, in the order
        // the fields were added, with Field taken from each field's Description.
        var errors = new DefaultTroubleshootingService().GetErrorRows(configuration);

        Assert.Equal(["Image", "Code", "QR"], errors.Select(x => x.Field));
        Assert.Equal([missingImage, "ab_12", "12A"], errors.Select(x => x.Value));
        await session.FillAsync();
        // Only row 2 fails; row 1 is still processed successfully.
        Assert.Equal([true, false], session.ProcessedPdfFiles.Select(x => x.Succeed));
        Assert.True(configuration.SpecialFields[0].ErrorOccured);
    }

    [Fact]
    public async Task TwoAddedTextFieldsEachHoldTheirOwnValue()
    {
        var folder = TestEnvironment.NewFolder();
        // A session with a single row, read back below as BulkPDF_1.pdf.
        var session = TestForms.CreateSession(folder, FillTests.Rows[0]);
        foreach (var value in new[] { "first", "second" })
        {
            // Both added fields share one position; only their values are checked.
            var added = new AdditionalNormalField { Position = new PointF(300, 100) };
            // The constant is set through the editor's nested text editor rather than on the
            // field, so the test shows each editor writes to its own added field.
            var editor = (SpecialFieldAdditionalEditorViewModel)PdfFieldEditorFactory.CreateSpecialFieldEditor(added, [], false, new FakeEditorSupport());
            ((NormalFieldTextEditorViewModel)editor.NestedEditor).ValueSource.Constant = value;
            session.Configuration!.SpecialFields.Add(added);
        }

        await session.FillAsync();

        using var document = PdfReader.Open(Path.Combine(folder, "out", "BulkPDF_1.pdf"), PdfDocumentOpenMode.Import);
        var fields = document.AcroForm!.Elements.GetArray("/Fields")!.Elements;
        // The form holds five fields (Name, Agree, Color, Size, City), so the two added fields
        // follow at indexes 5 and 6. Index 0 is Name, filled from the mapped row.
        Assert.Equal(["Ann", "first", "second"], new[] { 0, 5, 6 }.Select(i => ((PdfDictionary)((PdfReference)fields[i]).Value).Elements.GetString("/V")));
    }

    /// <summary>
    /// Copies the standard AcroForm and adds an unsigned signature field whose dictionary is also
    /// its widget. It is listed both in the page's /Annots and in the AcroForm /Fields, so it is
    /// both a form field and a page annotation.
    /// </summary>
    private static string CreateFormWithSignatureField(string folder)
    {
        var path = Path.Combine(folder, "signable.pdf");
        using var document = PdfReader.Open(TestForms.CreateAcroForm(Path.Combine(folder, "form.pdf")), PdfDocumentOpenMode.Modify);
        var widget = new PdfDictionary(document);
        // AddObject makes the widget indirect, giving it the Reference that both arrays store.
        document.Internals.AddObject(widget);
        widget.Elements.SetName("/FT", "/Sig");
        widget.Elements.SetString("/T", "Signature");
        widget.Elements.SetName("/Type", "/Annot");
        widget.Elements.SetName("/Subtype", "/Widget");
        widget.Elements.SetRectangle("/Rect", new PdfRectangle(new XRect(300, 50, 200, 50)));
        document.Pages[0].Elements.GetArray("/Annots")!.Elements.Add(widget.Reference!);
        document.Internals.Catalog.Elements.GetDictionary("/AcroForm")!.Elements.GetArray("/Fields")!.Elements.Add(widget.Reference!);
        document.Save(path);
        return path;
    }

    private static string CreateCertificate(string path, string password)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=BulkPDF Test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Valid from a day ago to a day ahead, so the certificate is current whatever the time of
        // day. The subject CN is the one AssertSigned expects.
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        // Exported as PFX so the private key is included, protected by the given password.
        File.WriteAllBytes(path, certificate.Export(X509ContentType.Pfx, password));
        return path;
    }

    /// <summary>
    /// /ByteRange has the form [offset1 length1 offset2 length2]: element 1 is where the gap for
    /// /Contents starts and element 2 is where it ends. The signed data is every byte outside that
    /// gap. The gap holds &lt;hex&gt;, so skipping one byte at each end leaves the hex digits. For
    /// example, start 1000 and end 1010 decode bytes 1001 to 1008.
    /// </summary>
    private static void AssertSigned(byte[] file, PdfDictionary signature)
    {
        var range = signature.Elements.GetArray("/ByteRange")!;
        var (start, end) = (range.Elements.GetInteger(1), range.Elements.GetInteger(2));
        // true marks the signature as detached, so the signed bytes are supplied here rather than
        // embedded in the CMS.
        var cms = new SignedCms(new ContentInfo([.. file[..start], .. file[end..]]), true);
        cms.Decode(Convert.FromHexString(System.Text.Encoding.ASCII.GetString(file, start + 1, end - start - 2)));
        // true verifies only the signature, not the certificate chain, which could not be built
        // for a self-signed certificate.
        cms.CheckSignature(true);
        Assert.Equal("CN=BulkPDF Test", cms.SignerInfos[0].Certificate!.Subject);
    }
}
