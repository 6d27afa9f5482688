/*
 * Checks a candidate file for a configuration reference and returns the outcome as a
 * FileValidationResult instead of throwing. A missing file or any read error becomes a failure. A
 * readable file is compared with what the configuration uses, and the PDF fields, tables or
 * columns it lacks are listed as warnings. PDF checks also return the password and source type
 * that worked.
 */
using BulkPDF_Business_Core.DataSource;
using BulkPDF_Business_Core.DocumentClasses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf.IO;

namespace BulkPDF_Business_Core.Configuration.Recovery;

public static class ConfigurationFileValidator
{
    public static FileValidationResult Validate(ConfigurationFileReference reference, string path, string? password)
    {
        var fullPath = reference.ResolvePath(path);
        if (!File.Exists(fullPath))
            return new FileValidationResult { Failure = FileValidationFailure.FileNotFound };
        try
        {
            // Any exception from either check ends here as Unreadable, with the exception
            // attached.
            return reference.IsPdf ? ValidatePdf(reference, fullPath, password) : ValidateDataSource(reference, fullPath);
        }
        catch (Exception exception)
        {
            return new FileValidationResult { Failure = FileValidationFailure.Unreadable, Exception = exception };
        }
    }

    private static FileValidationResult ValidatePdf(ConfigurationFileReference reference, string path, string? password)
    {
        var passwordRequired = false;
        // The callback runs only when the given password does not open the file; it records that
        // and aborts the open.
        PdfReader.Open(path, password!, PdfDocumentOpenMode.Import, args =>
        {
            passwordRequired = true;
            args.Abort = true;
        })?.Dispose();
        if (passwordRequired)
            return new FileValidationResult { Failure = FileValidationFailure.PdfPasswordRequired };

        // The source type is returned as "FullName, AssemblyName", the form Json.NET reads from
        // "$type", so Apply can write it back.
        PDFSource source = PDFSource.IsXFADocument(path, password) ? new PDFSourceXFA() : new PDFSourceAcroforms();
        source.SourceFilePath = path;
        source.Password = password;
        // Names are compared exactly. A configured field without a Name counts as "" and is
        // usually reported missing.
        var fieldNames = source.GetFields().Select(x => x.Name).ToHashSet();
        var type = source.GetType();
        return new FileValidationResult
        {
            PdfSourceType = $"{type.FullName}, {type.Assembly.GetName().Name}",
            Password = password,
            MissingPdfFields = ConfigurationRepairDocument.NormalFields(reference.Root)
                .Select(x => (string?)x["Name"] ?? string.Empty)
                .Where(x => !fieldNames.Contains(x))
                .ToList()
        };
    }

    private static FileValidationResult ValidateDataSource(ConfigurationFileReference reference, string path)
    {
        // Cloned so that setting the candidate path leaves the configuration being repaired
        // unchanged.
        var node = (JObject)reference.Node.DeepClone();
        node[reference.PathProperty] = path;
        var dataSource = node.ToObject<IDataSource>(JsonSerializer.Create(ConfigurationSerializer.Settings))!;
        // Open sits outside the try, so a failed open skips Close and Validate reports Unreadable.
        dataSource.Open();
        try
        {
            var tableName = (string?)reference.Root["SelectedTableName"];
            if (tableName == null)
                return new FileValidationResult();
            if (!dataSource.GetTableNames().Contains(tableName))
                return new FileValidationResult { MissingTables = [tableName] };

            var columns = dataSource.GetColumnNames(tableName);
            return new FileValidationResult
            {
                MissingColumns = ConfigurationRepairDocument.ColumnReferences(reference.Root)
                    .Select(x => (string)x!)
                    .Where(x => !columns.Contains(x))
                    .Distinct()
                    .ToList()
            };
        }
        finally
        {
            dataSource.Close();
        }
    }
}
