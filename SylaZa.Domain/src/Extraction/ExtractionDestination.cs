namespace SylaZa.Domain.Extraction;

/// <summary>Where a stored variable would be written.</summary>
public enum ExtractionDestination
{
    /// <summary>The active environment.</summary>
    ActiveEnvironment,

    /// <summary>The collection's own shared values.</summary>
    Collection
}
