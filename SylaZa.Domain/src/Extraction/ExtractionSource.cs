namespace SylaZa.Domain.Extraction;

/// <summary>Where a stored variable's value comes from.</summary>
public enum ExtractionSource
{
    /// <summary>The received JSON body.</summary>
    JsonBody,

    /// <summary>A received header's value.</summary>
    Header,

    /// <summary>The status code the response carried.</summary>
    Status,

    /// <summary>The received body as text, read by a pattern.</summary>
    TextBody
}
