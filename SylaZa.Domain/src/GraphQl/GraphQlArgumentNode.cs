using System;
using System.Collections.Generic;

namespace SylaZa.Domain.GraphQl;

/// <summary>One <c>name: value</c> argument.</summary>
public sealed record GraphQlArgumentNode
{
    /// <summary>The name before the <c>:</c>.</summary>
    public required string Name
    {
        // Only the name; the colon and value are covered by Span.
        get;
        init;
    }

    /// <summary>Name start through the value.</summary>
    public required GraphQlSpan Span
    {
        get;
        init;
    }

    /// <summary>Every <c>$name</c> used as this value.</summary>
    public IReadOnlyList<GraphQlVariableUse> Variables
    {
        get;
        // Empty when the value uses no variables; never null by default.
        init;
    } = Array.Empty<GraphQlVariableUse>();
}
