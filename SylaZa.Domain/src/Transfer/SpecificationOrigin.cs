namespace SylaZa.Domain.Transfer;

/// <summary>Where a specification's text came from, recorded on the exchange.</summary>
public enum SpecificationOrigin
{
    /// <summary>The document file the operation was imported from.</summary>
    File,

    /// <summary>The document's address, fetched when its text was to be read.</summary>
    Address
}
