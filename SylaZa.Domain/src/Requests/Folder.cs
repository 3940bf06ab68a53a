/*
 * Holds a folder's identity, name, parent, position and scope settings, and builds each instance
 * through Restore, whose overload with settings builds the folder first and then applies the
 * settings through Configure.
 */
namespace SylaZa.Domain.Requests;

using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Domain.Ordering;

/// <summary>A folder of requests and subfolders, the unit worth sharing.</summary>
public sealed class Folder : Entity<FolderId>, IContentItem, IOrdered
{
    public const int MaximumNameLength = 100;

    /// <summary>The settings the folder applies to everything beneath it.</summary>
    public ScopeSettings Settings { get; private set; } = ScopeSettings.None;

    // Private so a folder is only created through Restore.
    private Folder() { }

    public FolderId? Parent { get; private set; }

    public int Position { get; private set; }

    public string Name { get; private set; } = string.Empty;

    Guid IContentItem.Key => Id.Value;

    FolderId? IContentItem.Container => Parent;

    /// <summary>
    /// Only negatives are refused, so a position of 0 or any larger value is accepted unchanged.
    /// </summary>
    public void MoveTo(int position)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(position);
        Position = position;
    }

    internal void Rename(string name) => Name = name;

    internal void Place(FolderId? parent, int position)
    {
        Parent = parent;
        // Routing through MoveTo means a negative position throws after Parent has already been
        // set.
        MoveTo(position);
    }

    /// <summary>
    /// The copy takes this folder's current Settings along with the new id, name, parent and
    /// position.
    /// </summary>
    internal Folder CopyAs(FolderId id, string name, FolderId? parent, int position) =>
        Restore(id, name, parent, position, Settings);

    internal void Configure(ScopeSettings settings) => Settings = settings;

    public static Folder Restore(FolderId id, string name, FolderId? parent, int position)
    {
        ArgumentNullException.ThrowIfNull(name);
        var folder = new Folder { Id = id, Name = name, Parent = parent };
        folder.MoveTo(position);
        return folder;
    }

    /// <summary>Restored with its <paramref name="settings"/>.</summary>
    public static Folder Restore(FolderId id, string name, FolderId? parent, int position, ScopeSettings settings)
    {
        // Checked before the folder is built, so a null never replaces the None default.
        ArgumentNullException.ThrowIfNull(settings);
        var folder = Restore(id, name, parent, position);
        folder.Configure(settings);
        return folder;
    }
}
