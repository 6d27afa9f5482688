/*
 * Verifies that special-field editors write their inputs onto the field they edit and report
 * HasChanges. It also checks that the SQL Server connection builder enables its commands only with
 * the required inputs and restores a saved connection string. Finally it checks that the builder
 * reports a failed connection test through the dialog service. Edit builds each editor through the
 * factory and asserts it starts unchanged.
 */
using System.Net;
using System.Net.Sockets;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Client_Shared.Workflows.PdfFieldEditors;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using Microsoft.Data.SqlClient;
using Syncfusion.Pdf.Barcode;

namespace BulkPDF_Business.Tests;

public class ClientEditorTests
{
    [Fact]
    public void HyperlinkEditorWritesTextUrlAndFontColourOnItsField()
    {
        var field = new HyperlinkField();
        var editor = Edit<SpecialFieldHyperlinkEditorViewModel>(field);
        // A hex string without "#" is accepted and parsed as pure red.
        editor.SelectFont.FontColorText = "FF0000";
        Assert.True(editor.HasChanges);
        Assert.Equal(BulkPdfColor.FromRgb(255, 0, 0), field.FieldSetableOptions.CustomFontColor);

        // A second editor on the same field starts without changes, so this HasChanges reflects
        // only the text and URL edits.
        editor = Edit<SpecialFieldHyperlinkEditorViewModel>(field);
        editor.TextValueSource.Constant = "Homepage";
        editor.UrlValueSource.DataSource = "Url";
        Assert.True(editor.HasChanges);
        Assert.Equal("Homepage", field.TextValueSource.Constant);
        Assert.Equal("Url", field.UrlValueSource.DataSource);
        Assert.Equal("Link text", editor.TextValueSource.Title);
    }

    [Fact]
    public void BidimensionalBarcodeEditorOffersAndWritesTheLevelsOfItsKind()
    {
        var pdf417 = new Pdf417();
        var editor = Edit<SpecialFieldBidimensionalBarcodeEditorViewModel>(pdf417);
        // For PDF417 the offered levels are the names of Pdf417ErrorCorrectionLevel, and no input
        // modes are offered.
        Assert.Equal(Enum.GetNames<Pdf417ErrorCorrectionLevel>(), editor.ErrorCorrectionLevels);
        Assert.False(editor.IsInputModeEnabled);
        Assert.Empty(editor.InputModes);
        editor.SelectedErrorCorrectionLevel = "Level3";
        editor.ValueSource.DataSource = "Code";
        Assert.True(editor.HasChanges);
        Assert.Equal(Pdf417ErrorCorrectionLevel.Level3, pdf417.ErrorCorrectionLevel);
        Assert.Equal("Code", pdf417.ValueSource.DataSource);
    }

    [Fact]
    public void UnidimensionalBarcodeEditorWritesItsSizesOnItsField()
    {
        var barcode = new UnidimensionalBarcode();
        var editor = Edit<SpecialFieldUnidimensionalBarcodeEditorViewModel>(barcode);
        // A new barcode shows its default bar height of 40 as text.
        Assert.Equal("40", editor.BarHeightText);
        editor.BarHeightText = "55.5";
        editor.NarrowBarWidthText = "2";
        editor.QuietZoneText = "4";
        Assert.True(editor.HasChanges);
        Assert.Equal((55.5f, 2f, 4f), (barcode.BarHeight, barcode.NarrowBarWidth, barcode.QuietZone.All));
    }

    [Fact]
    public async Task SqlServerConnectionBuilderNeedsItsFieldsAndReportsAFailedConnection()
    {
        // Port 0 picks a free port. Closing each accepted socket makes every connection attempt
        // fail at once, without a real SQL Server.
        using var hangingUpServer = new TcpListener(IPAddress.Loopback, 0);
        hangingUpServer.Start();
        _ = Task.Run(async () =>
        {
            while (true)
                (await hangingUpServer.AcceptSocketAsync()).Close();
        });
        // "tcp:host,port" is the SqlClient form for a server name with an explicit TCP port.
        var serverName = "tcp:127.0.0.1," + ((IPEndPoint)hangingUpServer.LocalEndpoint).Port;
        var dialog = new RecordingMessageDialogService();
        var builder = new SqlServerConnectionBuilderViewModel(new DefaultSqlConnectionTester(), dialog);
        builder.ServerName = serverName;
        // A server name alone is not enough: OK also needs the database name.
        Assert.False(builder.OkCommand.CanExecute(null));
        builder.DatabaseName = "Orders";
        Assert.True(builder.OkCommand.CanExecute(null) && builder.TestCommand.CanExecute(null));
        // The default authentication mode builds a connection string with integrated security.
        Assert.True(new SqlConnectionStringBuilder(builder.BuildConnectionString()).IntegratedSecurity);

        // Mode 1 needs both a user name and a password; with only the user name, both commands are
        // disabled.
        builder.SelectedAuthenticationMode = builder.AuthenticationModes[1];
        builder.UserName = "sa";
        Assert.False(builder.OkCommand.CanExecute(null) || builder.TestCommand.CanExecute(null));
        builder.Password = "pw";
        Assert.True(builder.TestCommand.CanExecute(null));
        var connection = new SqlConnectionStringBuilder(builder.BuildConnectionString());
        Assert.Equal((serverName, "Orders", "sa", "pw", false),
            (connection.DataSource, connection.InitialCatalog, connection.UserID, connection.Password, connection.IntegratedSecurity));

        // Reopening from the saved string must select mode 1 again and restore the password.
        var reopened = new SqlServerConnectionBuilderViewModel(new DefaultSqlConnectionTester(), dialog, connection.ConnectionString);
        Assert.Same(reopened.AuthenticationModes[1], reopened.SelectedAuthenticationMode);
        Assert.Equal("pw", reopened.Password);

        await builder.TestCommand.ExecuteAsync(null);
        // The failed test must produce exactly one message, with this wording.
        Assert.Equal("A connection could not be established.", Assert.Single(dialog.Messages));
    }

    private static T Edit<T>(SpecialField field)
    {
        // The editor is offered the columns "Url" and "Code".
        var editor = PdfFieldEditorFactory.CreateSpecialFieldEditor(field, ["Url", "Code"], false, new FakeEditorSupport());
        Assert.False(editor.HasChanges);
        return Assert.IsType<T>(editor);
    }

    /// <summary>
    /// Records every info and error message; a yes/no/cancel prompt is not expected and throws.
    /// </summary>
    private sealed class RecordingMessageDialogService : IMessageDialogService
    {
        public List<string> Messages { get; } = [];

        public Task ShowInfoAsync(string title, string message)
        {
            Messages.Add(message);
            return Task.CompletedTask;
        }

        public Task ShowErrorAsync(string title, string message) => ShowInfoAsync(title, message);

        public Task<MessageDialogResult> ShowYesNoCancelAsync(string title, string message) => throw new NotSupportedException();
    }
}
