using Jalronor.Sdk.Domain.Ordering;

namespace SylaZa.Domain.Requests;

/// <summary>One thing that sits inside a collection and is not a folder.</summary>
public interface IContentItem : IOrdered
{
    /// <summary>The item's key.</summary>
    Guid Key { get; }

    /// <summary>The item's name.</summary>
    string Name { get; }

    /// <summary>The folder the item sits directly in, and null where it sits at the collection's root.</summary>
    FolderId? Container { get; }
}
