/*
 * Keeps lifecycle flags in the shared ini configuration and an autosave copy of the session
 * configuration in the working directory. CloseApplicationNormally sets the normal-close flag.
 * ScheduleAbnormalCloseMarker clears that flag after one minute in the background, so once a run
 * passes a minute the flag reads true only if a normal close happened after the marker fired.
 * StartAutosaveMaintenance deletes any existing autosave file first, so LoadAutosaveConfiguration
 * must run before it if a previous autosave is to be recovered.
 */
using BulkPDF_Business_Client_Shared.Workflows;
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.Classes;
using BulkPDF_Business_Core.Configuration;
using BulkPDF_Business_Core.License;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultClientLifecycleService : IClientLifecycleService
{
    /// <summary>
    /// Written to the log on a normal close as a marker line.
    /// </summary>
    private const string CloseApplicationTag = "CLOSEAPPLICATION";
    private static readonly TimeSpan AutosaveInterval = TimeSpan.FromSeconds(30);
    private static string AutosaveConfigurationFilePath
        => Path.Combine(StaticHelperCore.WorkingDirectoryPath, "Autosave.BulkPDF");

    public bool AutosaveConfigurationExists => File.Exists(AutosaveConfigurationFilePath);

    public bool HasBeenClosedNormally => IniConfiguration.Instance.HasBeenClosedNormally;

    public bool IsFirstUseCompleted => IniConfiguration.Instance.IsFirstUseCompleted;

    public void CloseApplicationNormally()
    {
        IniConfiguration.Instance.HasBeenClosedNormally = true;
        Logging.Info(CloseApplicationTag);
    }

    public void LoadAutosaveConfiguration(BulkPdfClientSession session)
    {
        ArgumentNullException.ThrowIfNull(session);
        Logging.Debug("Load autosave configuration. FilePath=" + AutosaveConfigurationFilePath);
        session.LoadConfiguration(AutosaveConfigurationFilePath);
    }

    public void LogoutLicense() => LicenseManager.TryLogout();

    public void MarkFirstUseCompleted() => IniConfiguration.Instance.IsFirstUseCompleted = true;

    public void ScheduleAbnormalCloseMarker()
    {
        // Fire-and-forget: the task is not awaited, and a failure is only logged.
        Task.Run(async () =>
        {
            try
            {
                await Task.Delay(TimeSpan.FromMinutes(1)).ConfigureAwait(false);
                IniConfiguration.Instance.HasBeenClosedNormally = false;
            }
            catch (Exception ex)
            {
                Logging.Error(ex);
            }
        });
    }

    public void StartAutosaveMaintenance(BulkPdfClientSession session)
    {
        // Clears the previous run's autosave; a failed delete is logged and ignored and does not
        // stop the loop below from starting.
        StaticHelperCore.TryCatchLogAndIgnore(() =>
        {
            if (File.Exists(AutosaveConfigurationFilePath))
                File.Delete(AutosaveConfigurationFilePath);
        });
        Task.Run(async () =>
        {
            // Never exits; it runs for the rest of the process, checking every 30 seconds.
            while (true)
            {
                StaticHelperCore.TryCatchLogAndIgnore(() =>
                {
                    // Writes only while the session has unsaved changes and a configuration, so a
                    // saved session leaves the last autosave file untouched.
                    if (session.HasUnsavedChanges && session.Configuration is { } configuration)
                        File.WriteAllText(AutosaveConfigurationFilePath, ConfigurationSerializer.Instance.Serialize(configuration));
                });
                await Task.Delay(AutosaveInterval).ConfigureAwait(false);
            }
        });
    }
}
