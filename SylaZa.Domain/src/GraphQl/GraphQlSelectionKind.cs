namespace SylaZa.Domain.GraphQl;

/// <summary>What a selection names.</summary>
public enum GraphQlSelectionKind
{
    /// <summary>A field, by its name and the alias the response will hold it under.</summary>
    Field,

    /// <summary>A fragment spread.</summary>
    FragmentSpread,

    /// <summary>An inline fragment.</summary>
    InlineFragment
}
