/*
 * Holds one editable BulkPDF configuration for a client UI and exposes its state as observable
 * properties (current configuration, file path, status text, busy and unsaved flags, preview URI).
 * Configurations enter the session by loading a file, accepting a recovery result or creating a
 * new one, and are edited by swapping the data source or PDF source. Every entry point runs
 * NormalizeConfiguration so later steps can rely on non-null collections. Fill operations run on a
 * worker thread inside the data-source guard and copy their per-file results, sorted, into the two
 * observable result collections.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.DataSource;
using BulkPDF_Business_Core.Configuration;
using BulkPDF_Business_Core.Configuration.Recovery;
using BulkPDF_Business_Core.DocumentClasses;
using BulkPDF_Business_Core.DocumentClasses.Fields;
using BulkPDF_Business_Core.DocumentClasses.Security;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed partial class BulkPdfClientSession : ObservableObject
{
    /// <summary>
    /// Static, so it is shared by every session in the process, because the current directory it
    /// guards is process-wide.
    /// </summary>
    private static readonly object ConfigurationLoadCurrentDirectoryLock = new();

    [ObservableProperty]
    private Configuration20211011? configuration;

    [ObservableProperty]
    private string? configurationFilePath;

    [ObservableProperty]
    private string statusMessage = "No configuration loaded.";

    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private bool hasUnsavedChanges;

    [ObservableProperty]
    private string? pdfPreviewSource;

    public bool HasConfiguration => Configuration != null;

    public ObservableCollection<ProcessedFilesInformation> ProcessedPdfFiles { get; } = [];
    public ObservableCollection<ProcessedFilesInformation> ProcessedMailFiles { get; } = [];

    /// <summary>
    /// Set to true only by AcceptRecoveredConfiguration; every other way of replacing the
    /// configuration or data source resets it to false.
    /// </summary>
    public bool PreserveMissingTableSelection { get; private set; }
    /// <summary>
    /// Carries the recovery result's review kind until a load, a new configuration or a data-source
    /// change clears it to null.
    /// </summary>
    public ConfigurationFileKind? FileRecoveryReviewKind { get; private set; }

    /// <summary>
    /// HasConfiguration is computed from Configuration, so it has to be raised by hand whenever the
    /// generated Configuration setter reports a change.
    /// </summary>
    partial void OnConfigurationChanged(Configuration20211011? value)
    {
        OnPropertyChanged(nameof(HasConfiguration));
    }

    /// <summary>
    /// Checks, normalizes the recovered configuration and resolves its preview path before closing
    /// the current data source, so an exception in those steps leaves the existing session
    /// untouched.
    /// </summary>
    public void AcceptRecoveredConfiguration(ConfigurationRecoveryResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        var loadedConfiguration = result.Configuration
            ?? throw new ArgumentException("The recovery result contains no configuration.", nameof(result));
        NormalizeConfiguration(loadedConfiguration);
        var previewSource = GetPdfPreviewSource(loadedConfiguration, result.FilePath);

        DataSourceOperationGuard.CloseDataSource(Configuration?.DataSource);
        PreserveMissingTableSelection = true;
        FileRecoveryReviewKind = result.ReviewKind;
        Configuration = loadedConfiguration;
        ConfigurationFilePath = result.FilePath;
        PdfPreviewSource = previewSource;
        // Unlike LoadConfiguration, the dirty flag comes from the result, so a repaired file stays
        // marked unsaved until it is written back.
        HasUnsavedChanges = result.HasUnsavedChanges;
        StatusMessage = result.HasUnsavedChanges
            ? "Loaded repaired configuration with unsaved changes."
            : $"Loaded {Path.GetFileName(result.FilePath)}.";
    }

    /// <summary>
    /// Reads the whole file, optionally decrypts it with the given password, deserializes it and
    /// then replaces all session state; a read, decrypt or deserialize failure throws before any
    /// property changes.
    /// </summary>
    public void LoadConfiguration(string filePath, string? encryptionPassword = null)
    {
        var fullPath = Path.GetFullPath(filePath);
        var serializedConfiguration = File.ReadAllText(fullPath);

        if (encryptionPassword != null)
            serializedConfiguration = EncryptionHelper.DecryptStringAESWithMD5HashKey(encryptionPassword, serializedConfiguration);

        var directoryPath = Path.GetDirectoryName(fullPath);
        Configuration20211011 loadedConfiguration;
        // Deserialization runs with the configuration file's folder as the current directory. The
        // lock keeps concurrent loads from interleaving their directory changes, and the finally
        // block restores the previous directory even when deserialization throws.
        lock (ConfigurationLoadCurrentDirectoryLock)
        {
            var previousDirectory = Environment.CurrentDirectory;
            try
            {
                // A path with no directory part gives an empty or null directory name, and the
                // current directory is then left as it is.
                if (!string.IsNullOrWhiteSpace(directoryPath))
                    Directory.SetCurrentDirectory(directoryPath);

                loadedConfiguration = ConfigurationSerializer.Instance.Deserialize(serializedConfiguration);
            }
            finally
            {
                Directory.SetCurrentDirectory(previousDirectory);
            }
        }

        PreserveMissingTableSelection = false;
        FileRecoveryReviewKind = null;
        Configuration = loadedConfiguration;
        // Here normalization happens after assignment, so the Configuration change notification
        // fires before the null collections are filled in.
        NormalizeConfiguration(Configuration);
        ConfigurationFilePath = fullPath;
        PdfPreviewSource = GetPdfPreviewSource(Configuration, ConfigurationFilePath);
        HasUnsavedChanges = false;
        StatusMessage = $"Loaded {Path.GetFileName(fullPath)}.";
    }

    /// <summary>
    /// A new configuration has no file path, so it starts dirty and SaveConfiguration needs an
    /// explicit path for its first save.
    /// </summary>
    public void CreateNewConfiguration()
    {
        PreserveMissingTableSelection = false;
        FileRecoveryReviewKind = null;
        Configuration = new Configuration20211011();
        NormalizeConfiguration(Configuration);
        ConfigurationFilePath = null;
        PdfPreviewSource = null;
        HasUnsavedChanges = true;
        StatusMessage = "Created a new configuration.";
    }

    /// <summary>
    /// An explicit path wins over the remembered one. For example, with ConfigurationFilePath
    /// "C:\cfg\a.json", SaveConfiguration() writes there, SaveConfiguration("D:\b.json") writes to
    /// D and remembers that path, and with neither available it throws.
    /// </summary>
    public void SaveConfiguration(string? filePath = null, string? encryptionPassword = null)
    {
        if (Configuration == null)
            throw new InvalidOperationException("No configuration is loaded.");

        NormalizeConfiguration(Configuration);
        var outputPath = string.IsNullOrWhiteSpace(filePath) ? ConfigurationFilePath : filePath;
        if (string.IsNullOrWhiteSpace(outputPath))
            throw new InvalidOperationException("No configuration file path is available.");

        var serializedConfiguration = ConfigurationSerializer.Instance.Serialize(Configuration);
        // A null password writes plain text; any non-null password, even an empty one, switches to
        // the encrypted form that LoadConfiguration expects when given the same password.
        if (encryptionPassword != null)
            serializedConfiguration = EncryptionHelper.EncryptStringAESWithMD5HashKey(encryptionPassword, serializedConfiguration);

        File.WriteAllText(outputPath, serializedConfiguration);
        ConfigurationFilePath = outputPath;
        HasUnsavedChanges = false;
        StatusMessage = $"Saved {Path.GetFileName(outputPath)}.";
    }

    public void ReplaceDataSource(IDataSource dataSource, string? selectedTableName = null)
    {
        ArgumentNullException.ThrowIfNull(dataSource);

        var hasSelectedTableName = !string.IsNullOrWhiteSpace(selectedTableName);
        if (hasSelectedTableName && dataSource is Excel or ReversedExcel or JSON or XML or MSAccess or MSAccessQuery)
        {
            DataSourceOperationGuard.ExecuteWithOpenedDataSource(
                new Configuration20211011 { DataSource = dataSource },
                () => dataSource.GetTableNames().ToList());
        }

        // With no table name given, the first table reported by the source is used. An
        // InvalidOperationException while opening it only sets the status and returns, leaving the
        // configuration unchanged; a source with no tables yields a null name but still counts as
        // success.
        if (string.IsNullOrWhiteSpace(selectedTableName)
            && !TryResolveDefaultSelectedTableName(dataSource, out selectedTableName))
        {
            StatusMessage = $"Could not open data source {dataSource.GetType().Name}.";
            return;
        }

        // EnsureConfiguration guarantees a normalized, non-null Configuration from here on,
        // creating a new one if needed.
        EnsureConfiguration();
        // Only the old data source held by the configuration is closed; the new source is stored
        // without being opened.
        DataSourceOperationGuard.CloseDataSource(Configuration.DataSource);
        PreserveMissingTableSelection = false;
        FileRecoveryReviewKind = null;
        Configuration.DataSource = dataSource;
        Configuration.ResetExceptForDataSource();
        // The table name is assigned after the reset call, so the chosen name is what remains
        // whatever the reset clears.
        Configuration.SelectedTableName = selectedTableName;
        PdfPreviewSource = GetPdfPreviewSource(Configuration, ConfigurationFilePath);
        HasUnsavedChanges = true;
        StatusMessage = $"Configured data source {dataSource.GetType().Name}.";
        // Raised explicitly because the configuration may have been created in place by
        // EnsureConfiguration.
        OnPropertyChanged(nameof(HasConfiguration));
    }

    public void ReplacePdfSource(PDFSource pdfSource)
    {
        ArgumentNullException.ThrowIfNull(pdfSource);

        // Fields are read from the PDF before the session is touched, so a PDF that cannot be read
        // leaves the current configuration as it was.
        var fields = new ObservableCollection<NormalField>(pdfSource.GetFields());
        EnsureConfiguration();

        Configuration.ResetExceptForDataSourceAndPDFSource();
        Configuration.PDFSource = pdfSource;
        // The field list is rebuilt from the PDF each time, replacing any previous field mappings.
        Configuration.NormalFields = fields;
        Configuration.SpecialFields ??= [];
        PdfPreviewSource = GetPdfPreviewSource(Configuration, ConfigurationFilePath);
        HasUnsavedChanges = true;
        StatusMessage = $"Loaded PDF {Path.GetFileName(pdfSource.SourceFilePath)}.";
        OnPropertyChanged(nameof(HasConfiguration));
    }

    /// <summary>
    /// Runs the PDF pass, the mail pass or both, in that order, on a thread-pool thread while the
    /// data source is held open by the guard. The cancellation callbacks let the filler service
    /// stop between files instead of aborting the whole task.
    /// </summary>
    public async Task FillAsync(
        FillExecutionMode executionMode = FillExecutionMode.PdfOnly,
        IProgress<FillProgressUpdate>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (Configuration == null)
            throw new InvalidOperationException("No configuration is loaded.");

        NormalizeConfiguration(Configuration);

        IsBusy = true;
        try
        {
            var processedPdfFiles = new ConcurrentBag<ProcessedFilesInformation>();
            var processedMailFiles = new ConcurrentBag<ProcessedFilesInformation>();
            // Passing the token to Task.Run means a token cancelled before the work starts
            // surfaces as a cancelled task without running the body.
            await Task.Run(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                Directory.CreateDirectory(Configuration.OutputPath);

                DataSourceOperationGuard.ExecuteWithOpenedDataSource(Configuration, () =>
                {
                    if (executionMode is FillExecutionMode.PdfOnly or FillExecutionMode.PdfAndMail)
                        DocumentFillerService.FillPDFAndSave(Configuration, (current, max, fileName) => progress?.Report(new FillProgressUpdate(current, max, $"PDF {current}/{max}: {fileName}")), () => cancellationToken.IsCancellationRequested, info: info => processedPdfFiles.Add(info));

                    if (executionMode is FillExecutionMode.MailOnly or FillExecutionMode.PdfAndMail)
                    {
                        // The letter is checked only when mail is requested, so in PdfAndMail mode
                        // the PDFs are already written before this can throw.
                        if (Configuration.Letter == null)
                            throw new InvalidOperationException("Mail generation requires a configured serial letter.");

                        DocumentFillerService.FillMailAndSave(
                            Configuration,
                            (current, max, fileName) => progress?.Report(new FillProgressUpdate(current, max, ClientText.Format("EmailProgress", current, max, fileName))),
                            () => cancellationToken.IsCancellationRequested,
                            info: info => processedMailFiles.Add(info));
                    }
                });
            }, cancellationToken);

            // Results are published before the cancellation check, so files produced before a
            // cancel still appear in the lists even though the call then throws
            // OperationCanceledException.
            ReplaceProcessedFiles(ProcessedPdfFiles, processedPdfFiles);
            ReplaceProcessedFiles(ProcessedMailFiles, processedMailFiles);

            if (cancellationToken.IsCancellationRequested)
                throw new OperationCanceledException(cancellationToken);

            StatusMessage = executionMode switch
            {
                FillExecutionMode.PdfOnly => ClientText.Get("PdfGenerationCompleted"),
                FillExecutionMode.MailOnly => ClientText.Get("EmailGenerationCompleted"),
                FillExecutionMode.PdfAndMail => ClientText.Get("PdfAndEmailGenerationCompleted"),
                _ => ClientText.Get("ProcessCompleted")
            };
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Produces the PDF for one one-based row by running the normal fill on a copy of the
    /// configuration restricted to that row.
    /// </summary>
    public async Task<ProcessedFilesInformation> GeneratePdfForRowAsync(
        int rowId,
        IProgress<FillProgressUpdate>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (Configuration == null)
            throw new InvalidOperationException("No configuration is loaded.");
        if (rowId < 1)
            throw new ArgumentOutOfRangeException(nameof(rowId), rowId, "Row IDs are one-based.");

        // Normalization runs before the checks, so a stored PreviewFilenameGenerator is cleared to
        // null here and the filename-generator check below then throws.
        NormalizeConfiguration(Configuration);
        if (Configuration.PDFSource == null)
            throw new InvalidOperationException("No PDF source is configured.");
        if (Configuration.FilenameGenerator == null)
            throw new InvalidOperationException("No filename generator is configured.");
        if (string.IsNullOrWhiteSpace(Configuration.OutputPath))
            throw new InvalidOperationException("No output folder is configured.");

        // The row list is assigned on the copy, so the session's own
        // RowIndexesWhichShouldBePrinted keeps its value.
        var previewConfiguration = Configuration.ShallowCopy();
        previewConfiguration.RowIndexesWhichShouldBePrinted = [rowId];
        var processedPdfFiles = new ConcurrentBag<ProcessedFilesInformation>();

        IsBusy = true;
        try
        {
            await Task.Run(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                Directory.CreateDirectory(previewConfiguration.OutputPath);

                DataSourceOperationGuard.ExecuteWithOpenedDataSource(previewConfiguration, () =>
                    DocumentFillerService.FillPDFAndSave(
                        previewConfiguration,
                        (current, max, fileName) => progress?.Report(new FillProgressUpdate(
                            current,
                            max,
                            $"PDF {current}/{max}: {fileName}")),
                        () => cancellationToken.IsCancellationRequested,
                        info: info => processedPdfFiles.Add(info)));
            }, cancellationToken);

            var processedFiles = processedPdfFiles
                .OrderBy(x => x.RowID)
                .ThenBy(x => x.File, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Unlike FillAsync, results are appended, so earlier fill and preview entries stay in
            // ProcessedPdfFiles.
            foreach (var processedFile in processedFiles)
            {
                ProcessedPdfFiles.Add(processedFile);
            }

            if (cancellationToken.IsCancellationRequested)
                throw new OperationCanceledException(cancellationToken);

            var result = processedFiles.FirstOrDefault(x => x.RowID == rowId);
            StatusMessage = result?.Succeed == true
                ? ClientText.Format("PdfPreviewGeneratedForRow", rowId)
                : ClientText.Format("PdfPreviewFailedForRow", rowId);

            // When the filler reports nothing for the row, for example after a cancel or an
            // out-of-range row, a failed result is built so callers always receive an object.
            return result ?? new ProcessedFilesInformation
            {
                RowID = rowId,
                Succeed = false,
                Message = ClientText.Format("NoPdfResultForRow", rowId)
            };
        }
        finally
        {
            IsBusy = false;
        }
    }

    public void SetOutputFolder(string outputFolderPath)
    {
        if (Configuration == null)
            throw new InvalidOperationException("No configuration is loaded.");

        Configuration.OutputPath = outputFolderPath;
        HasUnsavedChanges = true;
        StatusMessage = $"Output folder set to {outputFolderPath}.";
    }

    public void MarkDirty()
    {
        if (Configuration != null)
            HasUnsavedChanges = true;
    }

    private static string? GetPdfPreviewSource(Configuration20211011? configuration, string? configurationFilePath)
    {
        var sourcePath = configuration?.PDFSource?.SourceFilePath;
        if (string.IsNullOrWhiteSpace(sourcePath))
            return null;

        sourcePath = Environment.ExpandEnvironmentVariables(sourcePath);
        // A relative path without a known configuration file is resolved against the process
        // current directory by GetFullPath.
        if (!Path.IsPathRooted(sourcePath)
            && !string.IsNullOrWhiteSpace(configurationFilePath))
        {
            sourcePath = Path.Combine(
                Path.GetDirectoryName(Path.GetFullPath(configurationFilePath))!,
                sourcePath);
        }

        sourcePath = Path.GetFullPath(sourcePath);
        return File.Exists(sourcePath)
            ? new Uri(sourcePath, UriKind.Absolute).AbsoluteUri
            : null;
    }

    private void EnsureConfiguration()
    {
        if (Configuration == null)
            CreateNewConfiguration();
        else
            NormalizeConfiguration(Configuration);
    }

    /// <summary>
    /// Replaces null collections and password sources with empty ones, so fill, save and UI code
    /// can use them without null checks. It also clears a PreviewFilenameGenerator, so that
    /// generator is never kept in, saved with or filled from the session's configuration.
    /// </summary>
    private static void NormalizeConfiguration(Configuration20211011 configuration)
    {
        configuration.NormalFields ??= [];
        configuration.SpecialFields ??= [];
        configuration.PasswordProtection ??= new ValueSource();
        configuration.OwnerPasswordProtection ??= new ValueSource();
        configuration.PermissionsFlags ??= [];
        configuration.RowIndexesWhichShouldBePrinted ??= [];
        if (configuration.FilenameGenerator is BulkPDF_Business_Core.FilenameGenerator.PreviewFilenameGenerator)
            configuration.FilenameGenerator = null;
    }

    /// <summary>
    /// ConcurrentBag has no order, so items are sorted by row and then by file name, ignoring case,
    /// to give the UI a stable listing; the target is cleared first.
    /// </summary>
    private static void ReplaceProcessedFiles(
        ObservableCollection<ProcessedFilesInformation> target,
        ConcurrentBag<ProcessedFilesInformation> source)
    {
        target.Clear();
        foreach (var item in source.OrderBy(x => x.RowID)
                     .ThenBy(x => x.File, StringComparer.OrdinalIgnoreCase))
        {
            target.Add(item);
        }
    }

    /// <summary>
    /// Opens the source through the guard only to read its first table name. Only
    /// InvalidOperationException is turned into false, so other exceptions propagate to
    /// ReplaceDataSource's caller.
    /// </summary>
    private static bool TryResolveDefaultSelectedTableName(IDataSource dataSource, out string? selectedTableName)
    {
        var configuration = new Configuration20211011 { DataSource = dataSource };
        try
        {
            selectedTableName = DataSourceOperationGuard.ExecuteWithOpenedDataSource(
                configuration,
                () => dataSource.GetTableNames().FirstOrDefault());
            return true;
        }
        catch (InvalidOperationException)
        {
            selectedTableName = null;
            return false;
        }
    }
}
