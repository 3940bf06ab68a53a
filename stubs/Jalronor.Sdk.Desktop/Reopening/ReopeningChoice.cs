// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Reopening), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>Whether the app opens again, when it starts, what was open when it last ended.</summary>
public sealed record ReopeningChoice(bool AtStart);
