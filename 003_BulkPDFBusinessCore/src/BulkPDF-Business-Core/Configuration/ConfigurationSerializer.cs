/*
 * Converts a job configuration to and from indented JSON. On reading, it also checks that the
 * referenced PDF and data source files load: their stored paths are made absolute, each file is
 * opened once, and any failure is wrapped in a file-specific exception that carries the path as
 * stored.
 */
using BulkPDF_Business_Core.CustomExceptions;
using Newtonsoft.Json;

namespace BulkPDF_Business_Core.Configuration;

public sealed class ConfigurationSerializer
{
    /// <summary>
    /// Auto writes "$type" where the runtime type differs from the declared one, e.g. for
    /// IDataSource or BaseFilenameGenerator, so the concrete classes come back. Replace builds new
    /// objects instead of filling the defaults that the initializers set.
    /// </summary>
    public static readonly JsonSerializerSettings Settings = new()
    {
        TypeNameHandling = TypeNameHandling.Auto,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        Formatting = Formatting.Indented
    };

    public static ConfigurationSerializer Instance { get; } = new();

    public string Serialize(Configuration20211011 configuration)
        => JsonConvert.SerializeObject(configuration, Settings);

    public Configuration20211011 Deserialize(string serializedConfiguration)
    {
        var configuration = JsonConvert.DeserializeObject<Configuration20211011>(serializedConfiguration, Settings)
            ?? throw new JsonSerializationException("The configuration is empty.");

        if (configuration.PDFSource != null)
        {
            var storedPath = configuration.PDFSource.SourceFilePath;
            // GetFullPath resolves relative paths against the process's current directory.
            configuration.PDFSource.SourceFilePath = Path.GetFullPath(storedPath);
            try
            {
                configuration.PDFSource.GetFields();
            }
            catch (Exception exception)
            {
                throw new FileCouldNotBeLoadedPDFException(storedPath, exception);
            }
        }

        if (configuration.DataSource != null)
        {
            var storedPath = configuration.DataSource.FilePath;
            configuration.DataSource.FilePath = Path.GetFullPath(storedPath);
            try
            {
                configuration.DataSource.Open();
            }
            catch (Exception exception)
            {
                throw new FileCouldNotBeLoadedSpreadsheetException(storedPath, exception);
            }
            finally
            {
                // Close runs after success and failure alike, so the returned configuration holds
                // a closed data source.
                configuration.DataSource.Close();
            }
        }

        return configuration;
    }
}
