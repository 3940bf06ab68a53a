using SylaZa.Contracts.Collections;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Ui.Screens.Welcome;

/// <summary>The laid-out welcome screen: the matching collections and the tab list, so the component
/// transforms nothing — its only logic is taking the opening step.</summary>
public sealed record WelcomeLayout {
    /// <summary>The matching collections, in saved order: the tab list's identities.</summary>
    public required IReadOnlyList<CollectionSummary> Shown { get; init; }

    /// <summary>The matching collections keyed by ID: the activation's owner.</summary>
    public required IReadOnlyDictionary<Guid, CollectionSummary> ShownById { get; init; }

    /// <summary>The tab list's synthesized lines and their initial focus.</summary>
    public required ProjectListLines Lines { get; init; }

    /// <summary>Nothing to show, not even before the first result.</summary>
    public static WelcomeLayout Empty { get; } = new() {
        Shown = [],
        ShownById = new Dictionary<Guid, CollectionSummary>(),
        Lines = ProjectListLines.Empty
    };
}
