// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.History;

/// <summary>What is asked of a history by its name, whatever it keeps.</summary>
internal interface IExecutionHistory
{
    Task<byte[]?> AttachmentAsync(string scope, Guid id, int index, CancellationToken cancellationToken);

    Task ForgetAsync(string scope, Guid id, CancellationToken cancellationToken);

    Task ClearAsync(string scope, bool forgetSetAside, CancellationToken cancellationToken);

    Task DismissSetAsideAsync(string scope, CancellationToken cancellationToken);
}
