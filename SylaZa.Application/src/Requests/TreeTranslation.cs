using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Application.Requests;

/// <summary>The bounded language of the domain contents into that of the protocol.</summary>
internal static class TreeTranslation
{
    /// <summary>The items under the <paramref name="folder"/>, each folder with its own under it, each with its requests in its order.</summary>
    public static IReadOnlyList<TreeItem> Items(CollectionContent content, FolderId? folder) =>
    [
        .. from item in content.ChildrenOf(folder) select item switch
        {
            Folder child => new TreeItem
            {
                Id = child.Id.Value,
                Kind = TreeItemKind.Folder,
                Name = child.Name,
                Children = Items(content, child.Id),
                Requests = content.RequestsIn(child.Id),
            },
            ApiRequest request => new TreeItem
            {
                Id = request.Id.Value,
                Kind = TreeItemKind.Request,
                Name = request.Name,
                Method = MethodTranslation.ToContract(request.Method),
            },
            _ => throw new ArgumentOutOfRangeException(nameof(content), item.GetType(), "The item is neither a folder nor a request."),
        },
    ];
}
