/*
 * Holds one unsupported feature, its message, and whether it blocks processing. All three values
 * are fixed at construction.
 */
namespace BulkPDF_Business_Client_Shared.Workflows;

public sealed class UnsupportedFeatureItem
{
    public UnsupportedFeatureItem(string feature, string message, bool blocksProcessing)
    {
        Feature = feature;
        Message = message;
        BlocksProcessing = blocksProcessing;
    }

    public bool BlocksProcessing { get; }

    public string Feature { get; }

    public string Message { get; }
}
