/*
 * Stores application settings as key=value lines in BulkPDF.ini in the working directory, through
 * one lazily created shared instance. The constructor reads the file once into a case-insensitive
 * dictionary. Typed properties fall back to defaults when a key is absent or cannot be parsed.
 * Every setter updates the dictionary and rewrites the whole file under one lock, so writes from
 * different threads do not interleave.
 */
using System.Globalization;

namespace BulkPDF_Business_Core.Classes;

public sealed class IniConfiguration
{
    private static readonly Lazy<IniConfiguration> LazyInstance = new(() => new IniConfiguration());
    private readonly Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
    private readonly object valuesLock = new();

    private IniConfiguration()
    {
        if (!File.Exists(FilePath))
            return;
        foreach (var line in File.ReadAllLines(FilePath))
        {
            var separatorIndex = line.IndexOf('=');
            // Only the first '=' splits, so "A = b=c" gives key "A" and value "b=c". Lines without
            // '=' or starting with it, such as blank lines or section headers, are skipped. A
            // repeated key keeps its last value.
            if (separatorIndex > 0)
                values[line[..separatorIndex].Trim()] = line[(separatorIndex + 1)..].Trim();
        }
    }

    public static IniConfiguration Instance => LazyInstance.Value;

    public static string FilePath => Path.Combine(StaticHelperCore.WorkingDirectoryPath, "BulkPDF.ini");

    public bool HasBeenClosedNormally
    {
        get => GetBool(nameof(HasBeenClosedNormally), true);
        set => Set(nameof(HasBeenClosedNormally), value);
    }

    public bool IsFirstUseCompleted
    {
        get => GetBool(nameof(IsFirstUseCompleted), false);
        set => Set(nameof(IsFirstUseCompleted), value);
    }

    public bool AutomaticallyJumpToTheLastPossiblePageAtStartup
    {
        get => GetBool(nameof(AutomaticallyJumpToTheLastPossiblePageAtStartup), false);
        set => Set(nameof(AutomaticallyJumpToTheLastPossiblePageAtStartup), value);
    }

    public bool OpenOutputDirectoryAfterProcessEnd
    {
        get => GetBool(nameof(OpenOutputDirectoryAfterProcessEnd), false);
        set => Set(nameof(OpenOutputDirectoryAfterProcessEnd), value);
    }

    public bool OverwriteExistingFilesWithoutAsking
    {
        get => GetBool(nameof(OverwriteExistingFilesWithoutAsking), false);
        set => Set(nameof(OverwriteExistingFilesWithoutAsking), value);
    }

    public string Language
    {
        // With no stored value, the current UI culture's two-letter code is returned, e.g. "de"
        // under German, and nothing is written.
        get => Get(nameof(Language)) ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        set => Set(nameof(Language), value);
    }

    public string SoftwareVersionChannel
    {
        get => Get(nameof(SoftwareVersionChannel)) ?? string.Empty;
        set => Set(nameof(SoftwareVersionChannel), value);
    }

    public string ServerUrl
    {
        get => Get(nameof(ServerUrl)) ?? "https://vendor-site.example/";
        set => Set(nameof(ServerUrl), value);
    }

    private string? Get(string key)
    {
        lock (valuesLock)
            return values.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// bool.TryParse ignores case and surrounding whitespace, so "TRUE" and " false " both parse;
    /// anything else gives the default.
    /// </summary>
    private bool GetBool(string key, bool defaultValue)
        => bool.TryParse(Get(key), out var value) ? value : defaultValue;

    private void Set(string key, object value)
    {
        lock (valuesLock)
        {
            // Invariant formatting writes booleans as "True" or "False", which GetBool reads back.
            values[key] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            // The file is rebuilt from the dictionary alone, so lines skipped on reading are
            // dropped.
            File.WriteAllLines(FilePath, values.Select(x => x.Key + "=" + x.Value));
        }
    }
}
