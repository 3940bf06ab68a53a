using SylaZa.Contracts.Requests;

namespace SylaZa.Ui.Screens.Collection;

public sealed partial class CollectionScreen : IAsyncDisposable
{
    /// <summary>
    /// Faz a árvore seguir a aba em foco: escolhe a requisição que ela mostra e abre as pastas até ela. Não faz nada
    /// enquanto o navegador é restaurado nem quando a mesma aba, na mesma janela, já foi seguida.
    /// </summary>
    void FollowTheEditor()
    {
        // While the tree is being restored, following the tab would fight the restored selection,
        // so nothing moves.
        if (_restoring)
            return;

        if (_workspace.IsEmpty || _workspace.Focused.SelectedTab is not { } request)
        {
            _followed = null;
            return;
        }

        // Keyed by group and tab, so the same tab in another window is followed again.
        var followed = (_workspace.FocusedGroup, request.Key);
        if (_followed == followed)
            return;
        _followed = followed;

        // Escolhida nos favoritos: a seleção fica lá.
        var selected = _treeState.SelectedKey;
        if (CollectionTreeNodes.IsInTheFavorites(selected) && CollectionTreeNodes.IdOf(selected) == request.Id)
            return;

        // Follows only when the path ends in a request node; the nodes before it are the folders
        // to open.
        if (PathTo(request.Id) is not [.. var parents, { Kind: TreeItemKind.Request }])
            return;

        // During a search the folders are not opened, only the request is selected.
        if (Searching)
        {
            _treeState.Select(KeyOf(request.Id));
            return;
        }

        _treeState.Follow(request.Id, IdsOf(parents));
    }

    /// <summary>Dá a aba em foco como já seguida, sem mexer na árvore.</summary>
    void FollowedAsOpened() =>
        _followed = !_workspace.IsEmpty && _workspace.Focused.SelectedTab is { } request
            ? (_workspace.FocusedGroup, request.Key)
            : null;
}
