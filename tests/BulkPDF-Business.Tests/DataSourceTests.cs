/*
 * Checks that a client session can switch its data source across four file kinds, and that a
 * failed switch keeps the previous source. Each source holds the same two tables, People and
 * Other, in its format's own layout. It is handed to BulkPdfClientSession.ReplaceDataSource, and
 * the resulting configuration is then queried through DefaultPdfPreviewService and ValueSource.
 */
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Core.DataSource;
using BulkPDF_Business_Core.DocumentClasses.Fields;

namespace BulkPDF_Business.Tests;

public class DataSourceTests
{
    [Fact]
    public void ReplaceDataSourceReadsEachFileKind()
    {
        var folder = TestEnvironment.NewFolder();
        // The two dates have distinct day and month values, so formatting row 2 as dd.MM.yyyy
        // gives exactly 24.12.1990.
        DateTime ann = new(2024, 3, 5), bob = new(1990, 12, 24);
        // ReversedExcel holds the same data transposed: each header is the first cell of a row and
        // the records run across the columns. Both workbooks repeat the Name header.
        IDataSource[] sources =
        [
            new Excel(TestWorkbook.Write(Path.Combine(folder, "a.xlsx"), ("People", [["Name", "Birthday", "Name"], ["Ann", ann, "x"], ["Bob", bob, "y"]]), ("Other", [["Id"], ["7"]]))),
            new ReversedExcel(TestWorkbook.Write(Path.Combine(folder, "r.xlsx"), ("People", [["Name", "Ann", "Bob"], ["Birthday", ann, bob], ["Name", "x", "y"]]), ("Other", [["Id", "7"]]))),
            new JSON(Write(folder, "a.json", """{"People":[{"Name":"Ann","Birthday":"2024-03-05"},{"Name":"Bob","Birthday":"1990-12-24"}],"Other":[{"Id":"7"}]}""")),
            new XML(Write(folder, "a.xml", "<D><People><Name>Ann</Name><Birthday>2024-03-05</Birthday></People><People><Name>Bob</Name><Birthday>1990-12-24</Birthday></People><Other><Id>7</Id></Other></D>"))
        ];
        var preview = new DefaultPdfPreviewService();
        foreach (var source in sources)
        {
            var session = new BulkPdfClientSession();
            session.ReplaceDataSource(source);
            var configuration = session.Configuration!;
            Assert.Equal("People", configuration.SelectedTableName);
            // The expected count is one more than the number of records, and Other, with one
            // record, expects 2 further down.
            Assert.Equal(3, preview.GetNumberOfUseableRows(configuration));
            // After ReplaceDataSource the source is expected to be closed again, so reading table
            // names without Open must throw.
            Assert.Throws<InvalidOperationException>(() => source.GetTableNames());

            source.Open();
            // Row index 2 selects Bob, the second record, read from the opened source through the
            // session's configuration.
            Assert.Equal("Bob", new ValueSource { DataSource = "Name" }.GetValue(configuration, 2));
            Assert.Equal("24.12.1990", new ValueSource { DataSource = "Birthday", DateTimeFormatString = "dd.MM.yyyy" }.GetValue(configuration, 2));
            source.Close();

            // Passing a table name selects that table instead of People, which was picked without
            // one above.
            session.ReplaceDataSource(source, "Other");
            Assert.Equal("Other", session.Configuration!.SelectedTableName);
            Assert.Equal(2, preview.GetNumberOfUseableRows(session.Configuration));
        }
    }

    [Fact]
    public void ReplaceDataSourceLeavesTheSessionUntouchedWhenTheFileCannotBeOpened()
    {
        var folder = TestEnvironment.NewFolder();
        var json = new JSON(Write(folder, "a.json", """{"People":[{"Name":"Ann"}]}"""));
        var broken = Write(folder, "broken.xlsx", "not a workbook");
        var session = new BulkPdfClientSession();
        session.ReplaceDataSource(json);

        // An unreadable .xlsx given without a table name is expected not to throw, while the same
        // file with an explicit table must throw; in both cases the session keeps the JSON source.
        session.ReplaceDataSource(new Excel(broken));
        Assert.Throws<InvalidOperationException>(() => session.ReplaceDataSource(new ReversedExcel(broken), "People"));
        // MSAccess is rejected with a NotSupportedException even though the .accdb path is never
        // created.
        var access = Assert.Throws<NotSupportedException>(() => session.ReplaceDataSource(new MSAccess(Path.Combine(folder, "a.accdb"))));

        Assert.Contains("Windows only", access.Message);
        Assert.Same(json, session.Configuration!.DataSource);
        Assert.Equal("People", session.Configuration.SelectedTableName);
    }

    /// <summary>
    /// Writes the text into the test folder and returns the full path, so it can go straight into a
    /// data source constructor.
    /// </summary>
    private static string Write(string folder, string name, string text)
    {
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, text);
        return path;
    }
}
