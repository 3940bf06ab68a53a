using System.Text.RegularExpressions;

namespace SylaZa.Domain.Environments;

/// <summary>
/// One named value an environment — or, through extractions, the data layer — records, addressed by
/// its <see cref="Name"/> within the environment that owns it: a <c>name</c> and a <c>value</c>, plus a <c>secret</c>
/// that says whether the value is sealed beside the collection.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Name"/> is the textual address — what `{{name}}` and `pm.environment.get`
/// read by — so a name outside the grammar below is an environment no
/// carrier takes whole. <see cref="Value"/> is the value a run expands to, still redacted in
/// diagnostics; <see cref="Secret"/> says the value rests apart from the file beside it.
/// </para>
/// </remarks>
/// <param name="Name">The name expanded in text — one to <see cref="MaximumNameLength"/> letters, digits, <c>_</c>, <c>-</c> and <c>.</c>. Required.</param>
/// <param name="Value">The value the name expands to. Required (empty survives).</param>
/// <param name="Secret">
/// True when the value belongs in secret storage rather than in the collection's environment
/// document — logs still redact it. Required.
/// </param>
/// <param name="Description">An optional note about what the variable is for; empty when omitted.</param>
public sealed partial record Variable
{
    /// <summary>Maximum length of a <see cref="Name"/> — the textual address <c>{{name}}</c>, <c>pm.environment.get</c> and extractions read by.</summary>
    public const int MaximumNameLength = 100;

    /// <summary>Maximum length of an optional <see cref="Description"/>.</summary>
    public const int MaximumDescriptionLength = 500;

    /// <summary>The name expanded in text.</summary>
    public required string Name { get; init; }

    /// <summary>The value the name expands to.</summary>
    public required string Value { get; init; }

    /// <summary>True when the value belongs in secret storage.</summary>
    public required bool Secret { get; init; }

    /// <summary>An optional note about what the variable is for; empty when omitted.</summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// True when <paramref name="name"/> is one the environment dialogue accepts — one to
    /// <see cref="MaximumNameLength"/> letters (Unicode <c>\p{L}</c>), decimal digits (<c>\p{Nd}</c>),
    /// <c>_</c>, <c>-</c> or <c>.</c> — the grammar every carrier must take back whole.
    /// </summary>
    public static bool IsValidName(string name) =>
        name is not null && name.Length is > 0 and <= MaximumNameLength && AName().IsMatch(name);

    // A constant pattern, checked at build time: nothing to inject.
    [GeneratedRegex("^[\\p{L}\\p{Nd}_.\\-]+$")]
    private static partial Regex AName();
}
