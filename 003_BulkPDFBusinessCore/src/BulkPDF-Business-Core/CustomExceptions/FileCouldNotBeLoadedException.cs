/*
 * Exceptions for a file that failed to load. The base class builds the message from the path and
 * keeps the path for callers, and the subclasses let PDF and data source failures be caught
 * separately. ConfigurationSerializer passes the path as stored, not the absolute one.
 */
namespace BulkPDF_Business_Core.CustomExceptions;

public class FileCouldNotBeLoadedException : Exception
{
    public FileCouldNotBeLoadedException(string filePath, Exception? innerException = null)
        : base("The file could not be loaded: " + filePath, innerException)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }
}

public class FileCouldNotBeLoadedPDFException : FileCouldNotBeLoadedException
{
    public FileCouldNotBeLoadedPDFException(string filePath, Exception? innerException = null)
        : base(filePath, innerException)
    {
    }
}

public class FileCouldNotBeLoadedSpreadsheetException : FileCouldNotBeLoadedException
{
    public FileCouldNotBeLoadedSpreadsheetException(string filePath, Exception? innerException = null)
        : base(filePath, innerException)
    {
    }
}
