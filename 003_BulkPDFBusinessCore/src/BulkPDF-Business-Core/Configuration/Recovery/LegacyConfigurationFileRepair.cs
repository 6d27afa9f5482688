/*
 * Swaps one file path for another by editing the configuration's raw text, without parsing it.
 */
using Newtonsoft.Json;

namespace BulkPDF_Business_Core.Configuration.Recovery;

public static class LegacyConfigurationFileRepair
{
    public static void ReplaceUniqueReference(string configFilePath, string brokenFilePath, string replacementFilePath)
    {
        var text = File.ReadAllText(configFilePath);
        // JsonConvert.ToString gives the quoted, escaped form, with backslashes doubled, so the
        // search matches the path as it is written in the file.
        var broken = JsonConvert.ToString(brokenFilePath);
        var index = text.IndexOf(broken, StringComparison.Ordinal);
        // Zero or several matches throw, so an ambiguous path is never replaced.
        if (index < 0 || text.IndexOf(broken, index + broken.Length, StringComparison.Ordinal) >= 0)
            throw new InvalidOperationException($"The path {brokenFilePath} does not stand exactly once in {configFilePath}.");
        File.WriteAllText(configFilePath, text.Remove(index, broken.Length).Insert(index, JsonConvert.ToString(replacementFilePath)));
    }
}
