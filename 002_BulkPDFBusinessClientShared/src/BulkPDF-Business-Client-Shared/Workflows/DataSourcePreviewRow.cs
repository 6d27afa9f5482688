/*
 * Holds a labelled data-source row for preview; ValuesText joins its values with " | ", treating
 * null values as empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed record DataSourcePreviewRow
{
    public string RowLabel { get; init; } = string.Empty;
    public IReadOnlyList<string> Values { get; init; } = new List<string>();
    public string ValuesText => string.Join(" | ", Values.Select(value => value ?? string.Empty));
}
