/*
 * Command-line example that fills a PDF form from a data file. The data source is chosen by file
 * extension, with anything other than .json or .xml read as Excel, and the PDF source as XFA or
 * AcroForm. Each normal field whose name matches a column is mapped to that column, then the rows
 * are filled and each result is printed. The exit code is 0 when all rows succeed, 2 when some
 * fail, and 1 for bad arguments or an exception.
 */
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Core.DataSource;
using BulkPDF_Business_Core.DocumentClasses;

if (args.Length < 3)
{
    Console.Error.WriteLine("Usage: BulkFill <form.pdf> <data file (.json/.xml/.xlsx)> <output folder> [config file to save]");
    return 1;
}

var pdfPath = Path.GetFullPath(args[0]);
var dataPath = Path.GetFullPath(args[1]);
IDataSource dataSource = Path.GetExtension(dataPath).ToLowerInvariant() switch
{
    ".json" => new JSON(dataPath),
    ".xml" => new XML(dataPath),
    _ => new Excel(dataPath)
};

try
{
    var session = new BulkPdfClientSession();
    session.ReplaceDataSource(dataSource);
    session.ReplacePdfSource(PDFSource.IsXFADocument(pdfPath, null)
        ? new PDFSourceXFA { SourceFilePath = pdfPath }
        : new PDFSourceAcroforms { SourceFilePath = pdfPath });

    var configuration = session.Configuration!;
    // The data source is opened only to read the column names of the selected table, then closed
    // before filling.
    dataSource.Open();
    var columns = dataSource.GetColumnNames(configuration.SelectedTableName!);
    dataSource.Close();
    foreach (var field in configuration.NormalFields.Where(x => columns.Contains(x.Name)))
        _ = new NormalFieldMappingRow(field) { DataSource = field.Name };

    session.SetOutputFolder(Path.GetFullPath(args[2]));
    await session.FillAsync(FillExecutionMode.PdfOnly);
    foreach (var file in session.ProcessedPdfFiles)
        Console.WriteLine($"Row {file.RowID}: {(file.Succeed ? file.File : "failed: " + file.Message)}");

    if (args.Length > 3)
        session.SaveConfiguration(Path.GetFullPath(args[3]));
    return session.ProcessedPdfFiles.All(x => x.Succeed) ? 0 : 2;
}
catch (Exception exception)
{
    Console.Error.WriteLine(exception.Message);
    return 1;
}
