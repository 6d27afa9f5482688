/*
 * Base for turning a configuration and a row index into an output file name.
 */
using BulkPDF_Business_Core.Configuration;

namespace BulkPDF_Business_Core.FilenameGenerator;

public abstract class BaseFilenameGenerator
{
    public abstract string GetFilename(Configuration20211011 configuration, int rowIndex);
}
