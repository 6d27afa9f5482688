/*
 * Produces temporary PDF files for previewing a configuration: a plain copy of the source form, a
 * copy with control-name annotations for one field, or a filled document for a single data row.
 * Source paths go through ResolvePdfSourceFilePath, which expands environment variables and
 * resolves relative paths against the configuration file, and each output gets a fresh path from
 * StaticHelperCore.GetNewTempPDFFilePath. File work runs on the thread pool through Task.Run and
 * checks the cancellation token before it starts, and again afterwards for annotation and filling.
 * Opening a preview in the default viewer works on a second temp copy.
 */
using System.Collections.Generic;

using BulkPDF_Business_Core;
using BulkPDF_Business_Core.Configuration;
using BulkPDF_Business_Core.DataSources;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.FilenameGenerator;
using BulkPDF_Business_Core.PlatformSpecific.PlatformServices;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultPdfPreviewService : IPdfPreviewService
{
    public async Task<string> CreateBasePreviewCopyAsync(
        Configuration20211011 configuration,
        string? configurationFilePath,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Resolution happens before Task.Run, so a missing or unconfigured source faults the
        // returned task without any copy being started.
        var sourceFilePath = ResolvePdfSourceFilePath(configuration, configurationFilePath);
        var targetFilePath = StaticHelperCore.GetNewTempPDFFilePath();

        await Task.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();

            File.Copy(sourceFilePath, targetFilePath, overwrite: true);
        }, cancellationToken);

        return targetFilePath;
    }

    public async Task<string> CreateHighlightedPreviewAsync(
        Configuration20211011 configuration,
        string? configurationFilePath,
        string fieldName,
        bool isXfa,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var sourceFilePath = ResolvePdfSourceFilePath(configuration, configurationFilePath);

        var targetFilePath = StaticHelperCore.GetNewTempPDFFilePath();

        await Task.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The caller decides the form type: XFA forms go through PDFTargetXFA and all others
            // through PDFTargetAcroforms, both given the same source, target and field name.
            if (isXfa)
            {
                PDFTargetXFA.AddControlNameAnnotationsToAllControls(
                    sourceFilePath,
                    targetFilePath,
                    fieldName);
            }
            else
            {
                PDFTargetAcroforms.AddControlNameAnnotationsToAllControls(
                    sourceFilePath,
                    targetFilePath,
                    fieldName);
            }

            // Checked again after the work, so a cancellation that arrives during annotation
            // throws instead of handing back the path.
            cancellationToken.ThrowIfCancellationRequested();
        }, cancellationToken);

        return targetFilePath;
    }

    public async Task<string> GeneratePreviewAsync(
        Configuration20211011 configuration,
        int previewDataRowId,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // The overrides below are assigned on a shallow copy, so the caller's configuration keeps
        // its own output path, filename generator and row selection.
        var previewConfiguration = configuration.ShallowCopy();

        var basePreviewFilePath = StaticHelperCore.GetNewTempPDFFilePath();
        var filenameGenerator = new PreviewFilenameGenerator(basePreviewFilePath);

        previewConfiguration.OutputPath = StaticHelperCore.WorkingDirectoryPath;
        previewConfiguration.FilenameGenerator = filenameGenerator;
        // Limits filling to the requested row; a previewDataRowId of 5 gives a set containing only
        // 5.
        previewConfiguration.RowIndexesWhichShouldBePrinted = new HashSet<int>
        {
            previewDataRowId
        };

        await Task.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The data source is opened around the fill, and cancellation reaches the filler
            // through shouldCancelCallback, which polls the token.
            DataSourceOperationGuard.ExecuteWithOpenedDataSource(
                previewConfiguration,
                () =>
                {
                    DocumentFillerService.FillPDFAndSave(
                        previewConfiguration,
                        progressCallback: null,
                        shouldCancelCallback: () => cancellationToken.IsCancellationRequested,
                        numberCallback: null,
                        processCallback: null,
                        mayOpenOutputDirectory: false);
                });

            cancellationToken.ThrowIfCancellationRequested();
        }, cancellationToken);

        // The returned path comes from the same generator instance that was handed to the filler,
        // combined with the working directory set as OutputPath.
        return Path.Combine(
            previewConfiguration.OutputPath,
            filenameGenerator.GetFilename(previewRowID: -1));
    }

    public IReadOnlyList<string> GetHighlightFields(Configuration20211011 configuration)
    {
        // Names are offered only when PDFSource.IsXfa is explicitly false; a null configuration, a
        // null PDFSource, an XFA source or missing NormalFields all give an empty list.
        if (configuration?.PDFSource?.IsXfa != false || configuration.NormalFields is null)
        {
            return Array.Empty<string>();
        }

        // Blank names are dropped and duplicates removed by ordinal comparison, so two names
        // differing only in case are both kept.
        return configuration.NormalFields
            .Select(static field => field.Name)
            .Where(static name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    public int GetNumberOfUseableRows(Configuration20211011 configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Without a data source there is nothing to open, so zero is returned without going
        // through the guard.
        if (configuration.DataSource is null)
        {
            return 0;
        }

        return DataSourceOperationGuard.ExecuteWithOpenedDataSource(
            configuration,
            () => configuration.DataSource.GetNumberOfUseableRows(configuration.SelectedTableName));
    }

    public bool TryOpenPreviewInDefaultViewer(string? previewAddress)
    {
        var previewFilePath = GetPreviewFilePath(previewAddress);

        if (string.IsNullOrWhiteSpace(previewFilePath) || !File.Exists(previewFilePath))
        {
            return false;
        }

        var tempPdf = StaticHelperCore.GetNewTempPDFFilePath();
        // The viewer is given its own temp copy rather than the preview file itself.
        File.Copy(previewFilePath, tempPdf, overwrite: true);

        if (PlatformHelper.TryOpenFileOrUrl(tempPdf))
        {
            return true;
        }

        // Reached only when opening failed; the copy is deleted so it does not linger.
        StaticHelperCore.TryCatchLogAndIgnore(() =>
        {
            if (File.Exists(tempPdf))
            {
                File.Delete(tempPdf);
            }
        });

        return false;
    }

    internal static string GetPreviewFilePath(string? previewAddress)
    {
        if (string.IsNullOrWhiteSpace(previewAddress))
        {
            return string.Empty;
        }

        if (Uri.TryCreate(previewAddress, UriKind.Absolute, out var uri) && uri.IsFile)
        {
            return uri.LocalPath;
        }

        return previewAddress;
    }

    internal static string ResolvePdfSourceFilePath(
        Configuration20211011 configuration,
        string? configurationFilePath)
    {
        var sourceFilePath = configuration?.PDFSource?.SourceFilePath;

        if (string.IsNullOrWhiteSpace(sourceFilePath))
        {
            throw new InvalidOperationException("No PDF source is configured.");
        }

        // Expansion comes before the rooted check, so a value like %USERPROFILE%\forms\a.pdf
        // counts as rooted once expanded.
        sourceFilePath = Environment.ExpandEnvironmentVariables(sourceFilePath);

        // Configuration files can be portable: the stored PDF source may be
        // relative to the configuration file location.
        if (!Path.IsPathRooted(sourceFilePath) && !string.IsNullOrWhiteSpace(configurationFilePath))
        {
            // With configuration file D:\jobs\a.json and source forms\f.pdf this gives
            // D:\jobs\forms\f.pdf; without a configuration path the relative value stays relative
            // to the process's current directory.
            sourceFilePath = Path.Combine(
                Path.GetDirectoryName(configurationFilePath) ?? string.Empty,
                sourceFilePath);
        }

        if (!File.Exists(sourceFilePath))
        {
            throw new FileNotFoundException(
                $"The PDF source file '{sourceFilePath}' does not exist.",
                sourceFilePath);
        }

        return sourceFilePath;
    }
}
