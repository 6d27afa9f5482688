/*
 * Checks how a saved configuration is repaired on load: a moved or password protected PDF, a
 * missing data column, a broken field entry, and replacement of a path text inside the file.
 * ConfigurationRecoveryCoordinator calls Dialogs, which counts each call, runs a scripted action
 * on the FileRecoveryViewModel and answers with the model's Accepted flag. The file-pick and
 * password prompts are delegates that return fixed strings. Text returns each key followed by {0},
 * so warning texts can be checked by key.
 */
using System.Globalization;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Core.Configuration;
using BulkPDF_Business_Core.Configuration.Recovery;
using BulkPDF_Business_Core.DataSource;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.FilenameGenerator;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf.IO;

namespace BulkPDF_Business.Tests;

public class RecoveryTests
{
    private static readonly Text Texts = new();

    [Fact]
    public async Task MovedPdfLoadsAfterTheUserPicksItAndIsSavedWithTheNewPath()
    {
        var folder = TestEnvironment.NewFolder();
        var configPath = Path.Combine(folder, "c.BulkPDF");
        TestForms.CreateSession(folder, new { Name = "Ann" }).SaveConfiguration(configPath);
        var moved = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "moved")).FullName, "form.pdf");
        // Moving the form makes the saved PDF path invalid, so loading needs the recovery dialog.
        File.Move(Path.Combine(folder, "form.pdf"), moved);
        // Choose runs the pick delegate, which returns the moved path, and Continue then closes
        // the dialog.
        var dialogs = new Dialogs(async model =>
        {
            await model.ChooseCommand.ExecuteAsync(null);
            model.ContinueCommand.Execute(null);
        });

        var result = await Coordinator(dialogs, moved).LoadAsync(configPath, folder);

        Assert.Equal(moved, result.Configuration.PDFSource!.SourceFilePath);
        // Reading the repair document from the file shows that the new path was written back into
        // the configuration file.
        Assert.Equal(moved, ConfigurationRepairDocument.Read(configPath, folder, null).References.Single(x => x.IsPdf).StoredPath);
        var session = new BulkPdfClientSession();
        session.AcceptRecoveredConfiguration(result);
        Assert.Same(result.Configuration, session.Configuration);
        Assert.Equal(configPath, session.ConfigurationFilePath);
        // Accepting a recovered result sets the configuration and its file path without marking
        // the session as changed.
        Assert.False(session.HasUnsavedChanges);
    }

    [Fact]
    public async Task PasswordProtectedPdfAsksForThePasswordAndCancellingReturnsNull()
    {
        var folder = TestEnvironment.NewFolder();
        var configPath = Path.Combine(folder, "c.BulkPDF");
        TestForms.CreateSession(folder, new { Name = "Ann" }).SaveConfiguration(configPath);
        var form = Path.Combine(folder, "form.pdf");
        using (var document = PdfReader.Open(form, PdfDocumentOpenMode.Modify))
        {
            // The form is saved encrypted to a side file, which replaces the original only after
            // the reader is disposed.
            document.SecuritySettings.UserPassword = "pw";
            document.Save(form + ".new");
        }

        File.Move(form + ".new", form, overwrite: true);
        var dialogs = new Dialogs(async model =>
        {
            Assert.True(model.NeedsPassword);
            await model.EnterPasswordCommand.ExecuteAsync(null);
            model.ContinueCommand.Execute(null);
        });

        // Cancelling the dialog makes LoadAsync return null.
        Assert.Null(await Coordinator(new Dialogs(model => Task.Run(model.Cancel))).LoadAsync(configPath, folder));
        // The password delegate returns pw, and the loaded PDF source keeps that password.
        var result = await Coordinator(dialogs, password: "pw").LoadAsync(configPath, folder);

        Assert.Equal("pw", result.Configuration.PDFSource!.Password);
        Assert.Equal("Name", result.Configuration.NormalFields[0].Name);
    }

    [Fact]
    public async Task RemovingAMissingColumnDropsItsMappings()
    {
        var folder = TestEnvironment.NewFolder();
        File.WriteAllText(Path.Combine(folder, "data.json"), """{"People":[{"Name":"Ann"}]}""");
        // The configuration maps the city field and one filename part to City, a column the JSON
        // data lacks.
        var configuration = MappedConfiguration();
        configuration.DataSource = new JSON("data.json");
        configuration.SelectedTableName = "People";
        var configPath = Path.Combine(folder, "c.BulkPDF");
        // The file is stored encrypted with the key secret, and both loaders below are given that
        // key.
        File.WriteAllText(configPath, EncryptionHelper.EncryptStringAESWithMD5HashKey("secret", ConfigurationSerializer.Instance.Serialize(configuration)));
        var dialogs = new Dialogs(model =>
        {
            // Continue stays blocked until the warnings are accepted; RemoveMissing then drops
            // every mapping to City.
            Assert.Contains("City", model.Warnings);
            Assert.False(model.CanContinue);
            model.WarningsAccepted = true;
            Assert.True(model.CanContinue);
            model.RemoveMissingCommand.Execute(null);
            return Task.CompletedTask;
        });

        var result = await Coordinator(dialogs).LoadAsync(configPath, folder, "secret");

        // The dialog is shown once. A plain LoadConfiguration gives the same result, so the
        // removal was also saved to the file.
        Assert.Equal(1, dialogs.Shown);
        var session = new BulkPdfClientSession();
        session.LoadConfiguration(configPath, "secret");
        foreach (var loaded in new[] { result.Configuration, session.Configuration! })
        {
            Assert.Equal("Name", loaded.NormalFields[0].FieldSetableOptions.ValueSource.DataSource);
            Assert.Null(loaded.NormalFields[1].FieldSetableOptions.ValueSource.DataSource);
            Assert.DoesNotContain(((PartsFilenameGenerator)loaded.FilenameGenerator!).Parts, x => x.Data == "City");
        }
    }

    [Fact]
    public async Task BrokenFieldIsSkippedAndDuplicateIdentifiersAreRenumbered()
    {
        var folder = TestEnvironment.NewFolder();
        var json = JObject.Parse(ConfigurationSerializer.Instance.Serialize(MappedConfiguration()));
        // Replacing the second field's options with a number makes that field unreadable, and the
        // loader is expected to skip it.
        json["NormalFields"]![1]!["FieldSetableOptions"] = 5;
        // Sets the second filename part's identifier to 1; after loading, the three parts must be
        // numbered 1, 2 and 3.
        json["FilenameGenerator"]!["Parts"]![1]!["Identifer"] = 1;
        var configPath = Path.Combine(folder, "c.BulkPDF");
        // Written as plain JSON, so LoadAsync gets no password.
        File.WriteAllText(configPath, json.ToString());

        // The dialog does nothing, so the result depends only on the automatic repairs.
        var result = await Coordinator(new Dialogs(_ => Task.CompletedTask)).LoadAsync(configPath, folder);

        Assert.Equal("name", Assert.Single(result.Configuration.NormalFields).Name);
        Assert.Equal([1, 2, 3], ((PartsFilenameGenerator)result.Configuration.FilenameGenerator!).Parts.Select(x => x.Identifer));
        Assert.Contains(result.LoadIssues, x => x.Kind == ConfigurationLoadIssueKind.Repaired);
        Assert.Contains("ConfigurationLoadIssueField city", ConfigurationLoadIssueText.GetPartialLoadWarning(result.LoadIssues, Texts));
        Assert.True(result.HasUnsavedChanges);
    }

    [Fact]
    public void ReplaceBrokenPathReplacesOnlyAUniquePath()
    {
        var folder = TestEnvironment.NewFolder();
        var configPath = Path.Combine(folder, "c.BulkPDF");
        var service = new DefaultFileLoadRecoveryService();
        File.WriteAllText(configPath, """{"A":"C:\\old\\a.pdf","B":"C:\\old\\a.pdf.bak"}""");

        // Only the exact quoted value C:\old\a.pdf is replaced; the longer a.pdf.bak path stays as
        // it is.
        service.ReplaceBrokenPathInConfiguration(configPath, @"C:\old\a.pdf", @"D:\new\a.pdf");

        Assert.Equal("""{"A":"D:\\new\\a.pdf","B":"C:\\old\\a.pdf.bak"}""", File.ReadAllText(configPath));
        File.WriteAllText(configPath, """{"A":"x.json","B":"x.json"}""");
        // A path that occurs twice cannot be replaced uniquely, so the call throws.
        Assert.Throws<InvalidOperationException>(() => service.ReplaceBrokenPathInConfiguration(configPath, "x.json", "y.json"));
    }

    /// <summary>
    /// pick and password default to empty strings, and each delegate returns its fixed value
    /// whenever it is asked.
    /// </summary>
    private static ConfigurationRecoveryCoordinator Coordinator(Dialogs dialogs, string pick = "", string password = "")
        => new(dialogs, _ => Task.FromResult(pick), () => Task.FromResult(password), Texts);

    /// <summary>
    /// Two text fields mapped to Name and City, plus a filename part with identifier 3 built on
    /// City.
    /// </summary>
    private static Configuration20211011 MappedConfiguration()
    {
        var configuration = new Configuration20211011();
        configuration.NormalFields.Add(new TextBoxField { Name = "name", FieldSetableOptions = { ValueSource = { DataSource = "Name" } } });
        configuration.NormalFields.Add(new TextBoxField { Name = "city", FieldSetableOptions = { ValueSource = { DataSource = "City" } } });
        ((PartsFilenameGenerator)configuration.FilenameGenerator!).Parts.Add(new FilenamePart { Identifer = 3, PartType = FilenamePartType.DataSource, Data = "City" });
        return configuration;
    }

    /// <summary>
    /// Counts each dialog call, runs the scripted action on the view model, then reports whether
    /// the model was accepted.
    /// </summary>
    private sealed class Dialogs(Func<FileRecoveryViewModel, Task> play) : IFileRecoveryDialogService
    {
        public int Shown { get; private set; }

        public async Task<bool> ShowAsync(FileRecoveryViewModel viewModel)
        {
            Shown++;
            await play(viewModel);
            return viewModel.Accepted;
        }
    }

    private sealed class Text : ITextResourceService
    {
        public string GetString(string key, CultureInfo? culture = null) => key + " {0}";
    }
}
