/*
 * Loads a configuration file and walks the user through repairing each file it references before
 * the configuration is built. Each reference is validated on the thread pool. One that is invalid
 * or has warnings opens a recovery dialog, and the chosen path and validation are applied to the
 * repair document; removing missing elements triggers another validation and possibly another
 * dialog. If building the configuration still throws, any invalid reference restarts the whole
 * pass, and otherwise a best-effort load is tried. Changes are saved atomically only when that
 * load reported no issues, and a failed save is returned in the result rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.Configuration;
using BulkPDF_Business_Core.Configuration.Recovery;
namespace BulkPDF_Business_Client_Shared.Workflows
{
    public sealed class ConfigurationRecoveryResult
    {
        public Configuration20211011 Configuration { get; init; }
        public string FilePath { get; init; }
        public Exception SaveFailure { get; init; }
        /// <summary>
        /// True when the save threw, or when the best-effort load reported issues, because saving
        /// is skipped in that case.
        /// </summary>
        public bool HasUnsavedChanges => SaveFailure is not null || LoadIssues.Count > 0;
        /// <summary>
        /// Kind of the first reference accepted with warnings; stays null when none was.
        /// </summary>
        public ConfigurationFileKind? ReviewKind { get; init; }
        public IReadOnlyList<ConfigurationLoadIssue> LoadIssues { get; init; } =
            Array.Empty<ConfigurationLoadIssue>();
    }
    public sealed class ConfigurationRecoveryCoordinator
    {
        private readonly IFileRecoveryDialogService dialogs;
        /// <summary>
        /// The file picker and password prompt are handed to each recovery view model, not called
        /// here.
        /// </summary>
        private readonly Func<ConfigurationFileReference, Task<string>> pickFile;
        private readonly Func<Task<string>> requestPassword;
        private readonly ITextResourceService text;

        public ConfigurationRecoveryCoordinator(IFileRecoveryDialogService dialogs,
            Func<ConfigurationFileReference, Task<string>> pickFile, Func<Task<string>> requestPassword,
            ITextResourceService text = null)
        {
            this.dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
            this.pickFile = pickFile ?? throw new ArgumentNullException(nameof(pickFile));
            this.requestPassword = requestPassword ?? throw new ArgumentNullException(nameof(requestPassword));
            this.text = text ?? new DefaultTextResourceService();
        }

        public async Task<ConfigurationRecoveryResult> LoadAsync(string filePath, string baseDirectory,
            string encryptionPassword = null)
        {
            // Reading and every validation below run on the thread pool, so the caller's context
            // stays free while dialogs are awaited.
            var document = await Task.Run(() => ConfigurationRepairDocument.Read(filePath, baseDirectory, encryptionPassword));
            ConfigurationFileKind? reviewKind = null;
            Configuration20211011 configuration;
            IReadOnlyList<ConfigurationLoadIssue> loadIssues = Array.Empty<ConfigurationLoadIssue>();
            while (true)
            {
                foreach (var reference in document.References)
                {
                    var validation = await Task.Run(() => ConfigurationFileValidator.Validate(
                        reference, reference.StoredPath, reference.Password));
                    while (true)
                    {
                        if (validation.IsValid && !validation.HasWarnings)
                        {
                            // Keeps only the text before the first comma, so "Type, Assembly"
                            // becomes "Type".
                            var storedType = reference.PdfSourceType?.Split(',')[0].Trim();
                            // A valid PDF reference whose stored type is one of these two but
                            // differs from the detected type gets the detected validation applied
                            // silently, without a dialog.
                            if (reference.IsPdf && storedType is "BulkPDF_Business_Core.DocumentClasses.PDFSourceXFA"
                                    or "BulkPDF_Business_Core.DocumentClasses.PDFSourceAcroforms" &&
                                !string.Equals(storedType, validation.PdfSourceType?.Split(',')[0].Trim(), StringComparison.Ordinal))
                                document.Apply(reference, reference.StoredPath, validation);
                            break;
                        }

                        var model = new FileRecoveryViewModel(reference, validation, pickFile, requestPassword, text, allowMissingElementRemoval: true);
                        // Returns null when the dialog is dismissed or not accepted, or when the
                        // user neither continues nor removes missing elements; nothing is saved
                        // then.
                        if (!await dialogs.ShowAsync(model) || !model.Accepted || !(model.CanContinue || model.RemoveMissingElements))
                            return null;
                        document.Apply(reference, model.CandidatePath, model.Validation);
                        // Without element removal the reference is finished, even if warnings
                        // remain.
                        if (!model.RemoveMissingElements)
                        {
                            // Only the first warning kind is kept for review; later ones do not
                            // overwrite it.
                            if (model.Validation.HasWarnings && reviewKind is null)
                                reviewKind = reference.Kind;
                            break;
                        }

                        // Removal changes the reference, so it is validated again, and the inner
                        // loop reopens the dialog if it still fails.
                        document.RemoveMissingElements(reference, model.Validation);
                        validation = await Task.Run(() => ConfigurationFileValidator.Validate(reference, reference.StoredPath, reference.Password));
                    }
                }

                try
                {
                    configuration = await Task.Run(document.LoadConfiguration);
                    break;
                }
                catch (Exception ex)
                {
                    Logging.Error(ex, nameof(LoadAsync));
                    var anyInvalid = false;
                    // Revalidates every reference, because the load failure may come from a file
                    // that changed or broke after the dialogs.
                    foreach (var candidate in document.References)
                    {
                        var validation = await Task.Run(() => ConfigurationFileValidator.Validate(candidate, candidate.StoredPath, candidate.Password));
                        if (!validation.IsValid)
                        {
                            anyInvalid = true;
                            break;
                        }
                    }

                    // Restarting the outer loop shows the dialogs again for the now-invalid
                    // references.
                    if (anyInvalid)
                        continue;
                    var bestEffort = await TryLoadBestEffortAsync(document);
                    // Rethrows the original load exception with its stack trace when the
                    // best-effort load also fails.
                    if (bestEffort is null)
                        throw;
                    configuration = bestEffort.Configuration;
                    loadIssues = bestEffort.Issues;
                    break;
                }
            }
            Exception saveFailure = null;
            // When issues exist, the document on disk is left unchanged.
            if (document.HasChanges && loadIssues.Count == 0)
            {
                try
                {
                    await Task.Run(document.SaveAtomically);
                }
                catch (Exception ex)
                {
                    Logging.Error(ex, nameof(LoadAsync));
                    saveFailure = ex;
                }
            }

            return new ConfigurationRecoveryResult
            {
                Configuration = configuration,
                FilePath = Path.GetFullPath(filePath),
                SaveFailure = saveFailure,
                ReviewKind = reviewKind,
                LoadIssues = loadIssues
            };
        }

        /// <summary>
        /// Logs and returns null instead of throwing, so LoadAsync can rethrow its own exception.
        /// </summary>
        private static async Task<ConfigurationBestEffortLoadResult> TryLoadBestEffortAsync(
            ConfigurationRepairDocument document)
        {
            try
            {
                return await Task.Run(document.LoadConfigurationBestEffort);
            }
            catch (Exception ex)
            {
                Logging.Error(ex, nameof(TryLoadBestEffortAsync));
                return null;
            }
        }
    }
}
