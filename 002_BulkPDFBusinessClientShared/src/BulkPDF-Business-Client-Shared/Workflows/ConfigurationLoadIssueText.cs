using System;
using System.Collections.Generic;
using System.Linq;
using BulkPDF_Business_Client_Shared.Services;
using BulkPDF_Business_Core.Configuration.Recovery;

namespace BulkPDF_Business_Client_Shared.Workflows
{
    public static class ConfigurationLoadIssueText
    {
        public static string GetPartialLoadWarning(IReadOnlyList<ConfigurationLoadIssue> issues, ITextResourceService text)
        {
            ArgumentNullException.ThrowIfNull(text);
            var parts = (issues ?? Array.Empty<ConfigurationLoadIssue>())
                .Where(issue => issue.Kind == ConfigurationLoadIssueKind.Skipped)
                .Select(issue => issue.FieldName is null
                    ? string.Format(text.GetString("ConfigurationLoadIssueSetting"), issue.Path)
                    : string.Format(text.GetString("ConfigurationLoadIssueField"), issue.FieldName))
                .Distinct(StringComparer.Ordinal)
                .ToList();
            if (parts.Count == 0)
                return null;

            var entries = Environment.NewLine + Environment.NewLine + string.Join(
                Environment.NewLine,
                parts.Select(part => "• " + part)) + Environment.NewLine + Environment.NewLine;
            return string.Format(text.GetString("ConfigurationLoadedPartially"), entries);
        }

        public static string GetRepairNotice(IReadOnlyList<ConfigurationLoadIssue> issues, ITextResourceService text)
        {
            ArgumentNullException.ThrowIfNull(text);
            issues ??= Array.Empty<ConfigurationLoadIssue>();
            return issues.Count > 0 && issues.All(issue => issue.Kind == ConfigurationLoadIssueKind.Repaired)
                ? text.GetString("ConfigurationDuplicateIdsRepaired")
                : null;
        }
    }
}
