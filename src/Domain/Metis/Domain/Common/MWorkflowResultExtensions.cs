namespace Metis.Domain.Common;

public static class MWorkflowResultExtensions
{
    /// <summary>True for Success and Warning; false for any other status and for no result.</summary>
    public static bool HasAnAcceptableStatus(this MWorkflowResult result) =>
        result != null && (result.Status == "Success" || result.Status == "Warning");
}
