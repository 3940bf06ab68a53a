namespace SylaZa.Application.Requests;

/// <summary>
/// Asks which rows of a collection's tree match a text, in either its names or its
/// requests' addresses.
/// </summary>
/// <remarks>
/// <para>
/// The search runs over the whole content the file holds.
/// </para>
/// </remarks>
public sealed record SearchCollectionTree(
    System.Guid CollectionId,
    string Text,
    SylaZa.Contracts.Requests.RequestLabel Label)
    : Jalronor.Sdk.Application.Queries.IQuery<SylaZa.Contracts.Requests.TreeSearch>;
