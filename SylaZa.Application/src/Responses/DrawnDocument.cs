namespace SylaZa.Application.Responses;

/// <summary>The largest body, in bytes, still shown as one drawn document: 256 KB.</summary>
public static class DrawnDocument
{
    /// <summary>
    /// 262144 is 256 × 1024; a body of exactly this many bytes still counts as one document.
    /// </summary>
    public const int MostBytes = 262144;

    /// <summary>True once a body this many bytes long overruns what is shown as one document.</summary>
    public static bool IsPastTheMost(long bytes) => bytes > MostBytes;
}
