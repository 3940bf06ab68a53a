using SylaZa.Application.Schemas;
using SylaZa.Contracts.GraphQl;
using SylaZa.Contracts.Requests;

namespace SylaZa.Application.GraphQl;

/// <summary>
/// Converts between GraphQL positions and offsets in one <see cref="JsonText"/>.
/// </summary>
internal static class GraphQlPlaces
{
    /// <summary>
    /// Line and column pass through as they are, so both sides must count them from the same base.
    /// </summary>
    public static int OffsetOf(JsonText text, GraphQlPosition at)
        => text.OffsetOf(new JsonPosition { Line = at.Line, Column = at.Column });

    /// <summary>
    /// One <see cref="JsonText.PositionOf"/> with a position out of it, the offset clamped to
    /// the text first so an out-of-range offset does not throw.
    /// </summary>
    public static GraphQlPosition PositionOf(JsonText text, int offset)
    {
        // A negative offset maps to the start and one past the end maps to the text's length, for
        // example 500 in a 120-character text becomes 120.
        var found = text.PositionOf(Math.Clamp(offset, 0, text.Text.Length));
        return new GraphQlPosition { Line = found.Line, Column = found.Column };
    }
}
