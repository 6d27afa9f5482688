/*
 * Supplies help and support resources: fixed website and feedback links, support mail text and a
 * link carrying the support code, and paths to assets bundled in a Res folder under the
 * application base directory.
 */
using BulkPDF_Business_Core;
using BulkPDF_Business_Core.Classes;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultHelpContentService : IHelpContentService
{
    public string WebsiteUrl => "https://vendor-site.example/";

    public string FeedbackUrl => "https://vendor-site.example/feedback";

    public string CreateSupportFallbackMessage(string supportCode)
    {
        // The SupportRequestFallback template receives, by index, the support address, the support
        // code, the log file path and a newline.
        return ClientText.Format(
            "SupportRequestFallback",
            "support@vendor-site.example",
            supportCode,
            Logging.LogFilePath,
            Environment.NewLine);
    }

    public string CreateSupportMailTarget(string supportCode)
    {
        var subject = "BulkPDF Business Support [" + supportCode + "]";
        return "mailto:" + "support@vendor-site.example" + "?subject=" + Uri.EscapeDataString(subject);
    }

    public string GetDocumentationFilePath()
    {
        // Example: language "de" looks for Res/BulkPDFBusiness_de.pdf. If that file is absent, the
        // English manual is used. If neither exists, the result is null.
        var localizedPath = ResolveBundledAssetPath(Path.Combine("Res", "BulkPDFBusiness_" + IniConfiguration.Instance.Language + ".pdf"));
        if (!string.IsNullOrWhiteSpace(localizedPath))
            return localizedPath;

        return ResolveBundledAssetPath(Path.Combine("Res", "BulkPDFBusiness_en.pdf"));
    }

    public string GetVideoQuickGuideUrl()
        => IniConfiguration.Instance.Language == "de"
            ? "https://www.youtube.com/watch?v=elCGim7o5jk"
            : "https://www.youtube.com/watch?v=AYYWL6ZquJY";

    public string LoadLegalNoticeText()
    {
        var filePath = ResolveBundledAssetPath(Path.Combine("Res", "LegalNotice.reversed.txt"));
        if (string.IsNullOrWhiteSpace(filePath))
            return string.Empty;

        // The stored file holds the text with its characters in reverse order; reversing the array
        // restores reading order.
        var reversedText = File.ReadAllText(filePath).ToCharArray();
        Array.Reverse(reversedText);
        return new string(reversedText);
    }

    private static string? ResolveBundledAssetPath(string relativePath)
    {
        var candidate = Path.Combine(AppContext.BaseDirectory, relativePath);
        // Gives null rather than a path when the file does not exist, and callers test for that.
        return File.Exists(candidate) ? candidate : null;
    }
}
