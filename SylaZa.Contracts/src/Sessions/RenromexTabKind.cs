using SylaZa.Contracts.Requests;

namespace SylaZa.Contracts.Sessions;

// What a tab is editing. Membership is append-only: the session persists
// the integer, so no member is ever renumbered or removed.
public enum RenromexTabKind
{
    /// <summary>
    /// Zero, so a default-initialised kind reads as a request tab.
    /// </summary>
    Request = 0,

    Folder = 1,

    Collection = 2,
}
