using System.Diagnostics.CodeAnalysis;

namespace SylaZa.Domain.GraphQl;

/// <summary>A <see cref="GraphQlTypeReference"/> is a type as a document writes it, together with the named type it unwraps to.</summary>
/// <remarks>
/// <para>
/// GraphQL writes a nullable reference as a name and a required one with a
/// trailing <c>!</c>; <see cref="IsNonNull"/> keeps that distinction separate from
/// the type&#39;s name so narrowing it removes the marker without renaming the type.
/// </para>
///
/// <para>
/// <see href="https://spec.graphql.org/September2025/#sec-Types"/>
/// </para>
/// </remarks>
public sealed record GraphQlTypeReference
{
    /// <summary>The authored reference, including its list wrapping and nonnull marker.</summary>
    public required string Written { get; init; }

    /// <summary>The named type the reference unwraps to.</summary>
    public required string Name { get; init; }

    /// <summary>Whether the authored reference carries a trailing nonnull marker.</summary>
    public bool IsNonNull => Written.EndsWith('!');

    /// <summary>The reference one list level narrower, or <c>null</c> when it is not a list.</summary>
    /// <remarks>
    /// <para>
    /// The element takes the same name with the outermost marker and bracket pair
    /// removed, which leaves a nonnull element as a nonnull element: the inner marker
    /// belongs to the element's own type, not to its place in the list.
    /// </para>
    /// </remarks>
    public GraphQlTypeReference? Item
    {
        // Narrowing depends only on the written form; Name is carried over unchanged because a
        // list and its element unwrap to the same named type.
        get
        {
            // The outermost marker belongs to this list itself, not to its element.
            var written = IsNonNull ? Written[..^1] : Written;

            // A bare name such as "String" or "String!" is not a list, so it has no element and
            // yields null.
            if (!written.StartsWith('[') || !written.EndsWith(']'))
            {
                return null;
            }

            // Example: "[[Int!]]!" gives "[Int!]", whose own Item gives "Int!", and "Int!" then
            // gives null.
            return this with { Written = written[1..^1] };
        }
    }
}
