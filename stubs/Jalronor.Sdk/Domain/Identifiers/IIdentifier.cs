// Stand-in for the maker's SDK (Jalronor.Sdk.Domain.Identifiers), which is not to be had: written from its callers.
namespace Jalronor.Sdk.Domain.Identifiers;

/// <summary>A typed identity wrapping a GUID, written and read through <see cref="Identifier"/>.</summary>
public interface IIdentifier<TSelf> : IParsable<TSelf>
    where TSelf : struct, IIdentifier<TSelf>
{
    Guid Value { get; }
}
