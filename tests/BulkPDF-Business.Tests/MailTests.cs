/*
 * Checks the mail output of a fill. PdfAndMail writes one .eml per row next to that row's PDF, and
 * MailOnly without a serial letter fails. Mails are read back with MimeKit and compared with the
 * row data and with the bytes of the written PDF.
 */
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Core.Configuration;
using MimeKit;

namespace BulkPDF_Business.Tests;

public class MailTests
{
    [Fact]
    public async Task PdfAndMailWritesOneMailPerRowWithItsPdfAttached()
    {
        var folder = TestEnvironment.NewFolder();
        var session = TestForms.CreateSession(
            folder,
            new { Name = "Ann", Mail = "ann@example.org", Text = "Hello Ann" },
            new { Name = "Bob", Mail = "bob@example.org", Text = "Hello Bob" },
            new { Name = "Cid", Mail = "cid@example.org", Text = "Hello Cid" });
        // Recipient, subject and body each take their value from a column of the same row.
        var letter = new SerialLetter();
        letter.Recipient.DataSource = "Mail";
        letter.Subject.DataSource = "Name";
        letter.Body.DataSource = "Text";
        session.Configuration!.Letter = letter;

        await session.FillAsync(FillExecutionMode.PdfAndMail);

        Assert.Equal(3, Directory.GetFiles(Path.Combine(folder, "out"), "*.pdf").Length);
        Assert.Equal([1, 2, 3], session.ProcessedMailFiles.Where(x => x.Succeed).Select(x => x.RowID));
        // Pairs each name with its 1-based row number, so Bob is checked against BulkPDF_2.eml and
        // BulkPDF_2.pdf.
        foreach (var (name, row) in new[] { "Ann", "Bob", "Cid" }.Select((x, i) => (x, i + 1)))
        {
            using var message = MimeMessage.Load(Path.Combine(folder, "out", $"BulkPDF_{row}.eml"));
            Assert.Equal($"{name.ToLowerInvariant()}@example.org", message.To.Mailboxes.Single().Address);
            Assert.Equal(name, message.Subject);
            Assert.Equal($"Hello {name}", message.TextBody.Trim());
            var attachment = (MimePart)message.Attachments.Single();
            Assert.Equal($"BulkPDF_{row}.pdf", attachment.FileName);
            using var content = new MemoryStream();
            // DecodeTo undoes the transfer encoding, so the attachment bytes can be compared with
            // the PDF file.
            attachment.Content.DecodeTo(content);
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "out", $"BulkPDF_{row}.pdf")), content.ToArray());
        }
    }

    [Fact]
    public async Task MailOnlyWithoutLetterFails()
    {
        var session = TestForms.CreateSession(TestEnvironment.NewFolder(), FillTests.Rows);

        var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => session.FillAsync(FillExecutionMode.MailOnly));

        Assert.Equal("Mail generation requires a configured serial letter.", exception.Message);
    }
}
