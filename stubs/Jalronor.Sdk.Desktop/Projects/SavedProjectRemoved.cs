// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Raised when a saved project is removed, so what was kept for it can be forgotten.</summary>
public sealed record SavedProjectRemoved(SavedProjectId Id) : IDomainEvent;
