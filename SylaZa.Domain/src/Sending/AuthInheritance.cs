using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Sending;

/// <summary>
/// The auth a request set to <see cref="RequestAuthKind.Inherit"/> sends: that of the nearest scope
/// around it that does not inherit in turn, from its own folder outwards to the collection.
/// </summary>
public static class AuthInheritance
{
    /// <summary>
    /// The auth inherited in <paramref name="folder"/> (the collection's root when null), with the
    /// folder it comes from; the folder is null when the collection's settings give it, and the auth
    /// is <see cref="RequestAuth.None"/> when no scope gives one.
    /// </summary>
    public static InheritedAuth Of(CollectionContent content, FolderId? folder)
    {
        ArgumentNullException.ThrowIfNull(content);
        foreach (var around in content.FoldersAround(folder).Reverse())
        {
            if (around.Settings.Auth.Kind != RequestAuthKind.Inherit)
            {
                return new InheritedAuth { Auth = around.Settings.Auth, Folder = around.Id, FolderName = around.Name };
            }
        }

        return new InheritedAuth
        {
            Auth = content.Settings.Auth.Kind == RequestAuthKind.Inherit ? RequestAuth.None : content.Settings.Auth,
        };
    }
}
