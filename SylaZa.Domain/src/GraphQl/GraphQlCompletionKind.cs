namespace SylaZa.Domain.GraphQl;

/// <summary>What a completion inserts.</summary>
public enum GraphQlCompletionKind
{
    /// <summary>A schema field inside a selection set.</summary>
    Field,

    /// <summary>An argument of the field at the position.</summary>
    Argument,

    /// <summary>An enum value where one is required.</summary>
    Value,

    /// <summary>A type, after a fragment's <c>on</c>, a variable's colon, or an inline fragment's <c>on</c>.</summary>
    Type,

    /// <summary>A variable the document declares, after a <c>$</c> in a value.</summary>
    Variable,
}
