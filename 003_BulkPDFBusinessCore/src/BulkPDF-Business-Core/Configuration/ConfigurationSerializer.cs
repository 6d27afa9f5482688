using BulkPDF_Business_Core.CustomExceptions;
using Newtonsoft.Json;

namespace BulkPDF_Business_Core.Configuration;

public sealed class ConfigurationSerializer
{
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
            configuration.PDFSource.SourceFilePath = Path.GetFullPath(configuration.PDFSource.SourceFilePath);
            try
            {
                configuration.PDFSource.GetFields();
            }
            catch (Exception exception)
            {
                throw new FileCouldNotBeLoadedPDFException(configuration.PDFSource.SourceFilePath, exception);
            }
        }

        if (configuration.DataSource != null)
        {
            configuration.DataSource.FilePath = Path.GetFullPath(configuration.DataSource.FilePath);
            try
            {
                configuration.DataSource.Open();
            }
            catch (Exception exception)
            {
                throw new FileCouldNotBeLoadedSpreadsheetException(configuration.DataSource.FilePath, exception);
            }
            finally
            {
                configuration.DataSource.Close();
            }
        }

        return configuration;
    }
}
