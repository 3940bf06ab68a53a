namespace SylaZa.Domain.GraphQl;

/// <summary>Which fact broke the document.</summary>
public enum GraphQlDiagnosticKind
{
    /// <summary>A violation of the grammar.</summary>
    Syntax,

    /// <summary>A selected field the parent type does not carry.</summary>
    UnknownField,

    /// <summary>An argument the field does not accept.</summary>
    UnknownArgument,

    /// <summary>A required argument that was not given.</summary>
    MissingArgument,

    /// <summary>A selection set written under a leaf — a scalar, an enum.</summary>
    SelectionOnLeaf,

    /// <summary>A composite type selected without a selection set.</summary>
    MissingSelection,

    /// <summary>A fragment applied to a type it could never be spread in.</summary>
    IncompatibleFragment,

    /// <summary>A variable used that no declaration names.</summary>
    UndeclaredVariable,

    /// <summary>A field the schema advises against selecting, quoting the reason the schema carries.</summary>
    Deprecated,

    /// <summary>A type after a colon or <c>on</c> the schema defines none of.</summary>
    UnknownType,

    /// <summary>A fragment spread of a fragment the document defines none of.</summary>
    UnknownFragment,
}
