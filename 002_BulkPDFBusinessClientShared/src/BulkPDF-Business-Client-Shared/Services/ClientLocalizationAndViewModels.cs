/*
 * Language selection helpers and two simple data shapes used by client dialogs. UiLanguageCatalog
 * turns a fixed list of language codes into display options made of the code, a separator and the
 * display name, and parses such an option back to its code. A free-form language name is mapped to
 * a supported code by walking up the culture parent chain. GetLanguageSelection uses that mapping,
 * with English as the default, to pick the matching option. CreateUiCulture builds the UI culture
 * from configuration and logs a warning before falling back to English.
 */
using BulkPDF_Business_Core;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace BulkPDF_Business_Client_Shared.Services;

/// <summary>
/// A record, so two rows with equal values compare equal; the string properties default to empty
/// and RowID to 0.
/// </summary>
public sealed record TroubleshootingErrorRow
{
    public string Field { get; init; } = string.Empty;

    public string FieldType { get; init; } = string.Empty;

    public string Message { get; init; } = string.Empty;

    public int RowID { get; init; }

    public string Value { get; init; } = string.Empty;
}

public sealed class SupportDialogContent
{
    public string Message { get; init; } = string.Empty;

    public string SaveSupportZipContent { get; init; } = string.Empty;

    public string SaveSupportZipToolTip { get; init; } = string.Empty;

    public string SupportCode { get; init; } = string.Empty;
}

public static class UiLanguageCatalog
{
    public const string SelectionSeparator = " : ";

    public const string FallbackLanguageCode = "en";

    public static IReadOnlyList<string> SupportedLanguageCodes { get; } =
    [
        "ar", "bg", "cs", "da", "de", "el", "en", "es", "et", "fi", "fr", "he", "hu", "id", "it", "ja", "ko",
        "lt", "lv", "nb", "nl", "pl", "pt", "ro", "ru", "sk", "sl", "sv", "tr", "uk", "vi", "zh"
    ];

    public static IReadOnlyList<string> GetLanguageOptions()
    {
        return SupportedLanguageCodes.Select(FormatLanguageOption).ToList();
    }

    public static string FormatLanguageOption(string languageCode)
    {
        var culture = CultureInfo.GetCultureInfo(languageCode);
        // Uses culture.Name rather than the passed code, so ParseLanguageCode on the result gives
        // the normalized name: "de" yields "de : " followed by the display name.
        return $"{culture.Name}{SelectionSeparator}{culture.DisplayName}";
    }

    public static string? ResolveSupportedLanguageCode(string? languageName)
    {
        if (string.IsNullOrWhiteSpace(languageName))
            return null;

        try
        {
            var culture = CultureInfo.GetCultureInfo(languageName.Trim());
            // Walks from specific to neutral culture: "pt-BR" is not listed, but its parent "pt"
            // is and is returned. The invariant culture has an empty name and ends the loop,
            // giving null.
            while (!string.IsNullOrEmpty(culture.Name))
            {
                var supportedCode = SupportedLanguageCodes.FirstOrDefault(code => string.Equals(code, culture.Name, StringComparison.OrdinalIgnoreCase));
                if (supportedCode is not null)
                    return supportedCode;

                culture = culture.Parent;
            }
        }
        catch (CultureNotFoundException)
        {
            return null;
        }

        return null;
    }

    public static string? GetLanguageSelection(IEnumerable<string> languageOptions, string? languageName)
    {
        var languageCode = ResolveSupportedLanguageCode(languageName) ?? FallbackLanguageCode;
        // Returns null when no option parses to the resolved code, including the "en" fallback.
        return languageOptions.FirstOrDefault(option => string.Equals(ParseLanguageCode(option), languageCode, StringComparison.OrdinalIgnoreCase));
    }

    public static string ParseLanguageCode(string? selection)
    {
        if (string.IsNullOrWhiteSpace(selection))
            return string.Empty;

        var separatorIndex = selection.IndexOf(SelectionSeparator, StringComparison.Ordinal);
        // Takes the text before the first separator, trimmed; a value without a separator is taken
        // whole.
        return separatorIndex < 0 ? selection.Trim() : selection[..separatorIndex].Trim();
    }

    public static CultureInfo CreateUiCulture(string? configuredLanguage)
    {
        if (!string.IsNullOrWhiteSpace(configuredLanguage))
        {
            try
            {
                // Any culture .NET accepts is returned, even one outside SupportedLanguageCodes.
                return new CultureInfo(configuredLanguage.Trim());
            }
            catch (CultureNotFoundException ex)
            {
                Logging.Warning($"Configured UI language is not a valid culture and falls back to {FallbackLanguageCode}. Language={configuredLanguage}; Exception={ex}");
            }
        }
        else
        {
            Logging.Warning($"Configured UI language is blank and falls back to {FallbackLanguageCode}.");
        }

        return new CultureInfo(FallbackLanguageCode);
    }
}
