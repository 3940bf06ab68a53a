using System.Diagnostics.CodeAnalysis;

namespace SylaZa.Domain.GraphQl;

/// <summary>A <see cref="GraphQlToken"/> names one lexical fact within a GraphQL document.</summary>
/// <remarks>
/// <para>
/// Each token keeps its kind and its source range, so later reading can point back
/// at exactly what was authored.
/// </para>
///
/// <para>
/// The token's <see cref="Value"/> defaults to the empty string unless the scanner sets it.
/// </para>
/// </remarks>
public sealed record GraphQlToken
{
    /// <summary>The lexical role of this token.</summary>
    public required GraphQlTokenKind Kind { get; init; }

    /// <summary>The scanned text, or empty when none was set.</summary>
    public string Value { get; init; } = string.Empty;

    /// <summary>The source range this token spans.</summary>
    public required GraphQlSpan Span { get; init; }
}
