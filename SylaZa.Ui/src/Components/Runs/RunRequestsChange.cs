using Jalronor.Sdk.Ui.Components.Trees;

namespace SylaZa.Ui.Components.Runs;

/// <summary>Which slice of the requests view a column change reached.</summary>
/// <param name="Checks">Whether the checked set changed - a check, an uncheck, a column move or a reset.</param>
/// <param name="Shown">The requests the columns display next, <see langword="null"/> while unchanged.</param>
/// <param name="Told">The requests the host was last handed, <see langword="null"/> when the host already
/// holds <paramref name="Shown"/>.</param>
public sealed record RunRequestsChange(bool Checks, IReadOnlySet<string>? Shown, IReadOnlySet<string>? Told);
