/*
 * Holds every setting of one bulk job: data source and table, PDF template, field mappings,
 * protection, selected rows, file naming, output path and letter. The reset methods copy members
 * from a freshly constructed instance, so the property initializers are the one place that defines
 * defaults.
 */
using System.Collections.ObjectModel;
using BulkPDF_Business_Core.DataSource;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.DocumentClasses.Security;
using BulkPDF_Business_Core.FilenameGenerator;

namespace BulkPDF_Business_Core.Configuration;

public class Configuration20211011
{
    public IDataSource? DataSource { get; set; }

    public string? SelectedTableName { get; set; }

    public PDFSource? PDFSource { get; set; }

    public ObservableCollection<NormalField> NormalFields { get; set; } = [];

    public ObservableCollection<SpecialField> SpecialFields { get; set; } = [];

    public ValueSource PasswordProtection { get; set; } = new();

    public ValueSource OwnerPasswordProtection { get; set; } = new();

    public ObservableCollection<PdfPermissionFlag> PermissionsFlags { get; set; } = [];

    public HashSet<int> RowIndexesWhichShouldBePrinted { get; set; } = [];

    public BaseFilenameGenerator? FilenameGenerator { get; set; } = new PartsFilenameGenerator();

    public string OutputPath { get; set; } = string.Empty;

    public SerialLetter? Letter { get; set; }

    public void ResetExceptForDataSource()
    {
        // PDFSource is cleared only here. DataSource and SelectedTableName survive both resets.
        ResetExceptForDataSourceAndPDFSource();
        PDFSource = null;
    }

    public void ResetExceptForDataSourceAndPDFSource()
    {
        // New collections are assigned rather than cleared, so a shallow copy taken earlier keeps
        // the old contents.
        var fresh = new Configuration20211011();
        NormalFields = fresh.NormalFields;
        SpecialFields = fresh.SpecialFields;
        PasswordProtection = fresh.PasswordProtection;
        OwnerPasswordProtection = fresh.OwnerPasswordProtection;
        PermissionsFlags = fresh.PermissionsFlags;
        RowIndexesWhichShouldBePrinted = fresh.RowIndexesWhichShouldBePrinted;
        FilenameGenerator = fresh.FilenameGenerator;
        OutputPath = fresh.OutputPath;
        Letter = fresh.Letter;
    }

    /// <summary>
    /// MemberwiseClone copies references only, so the copy shares NormalFields and the other
    /// collections and objects with the original.
    /// </summary>
    public Configuration20211011 ShallowCopy() => (Configuration20211011)MemberwiseClone();
}
