namespace SylaZa.Contracts.Sending;

/// <summary>Where a variable's value comes from: the kind of scope and, for a folder or an
/// environment, its name.</summary>
public sealed record VariableSource
{
    /// <summary>The collection's inline scope variables.</summary>
    public static VariableSource Collection { get; } = new() { Kind = VariableSourceKind.Collection };

    /// <summary>The global environment.</summary>
    public static VariableSource Global { get; } = new() { Kind = VariableSourceKind.Global };

    /// <summary>The iteration data of a run.</summary>
    public static VariableSource IterationData { get; } = new() { Kind = VariableSourceKind.IterationData };

    public required VariableSourceKind Kind { get; init; }

    /// <summary>The folder's or the environment's name; null for the other kinds.</summary>
    public string? Name { get; init; }

    /// <summary>A folder's own inline scope variables.</summary>
    public static VariableSource Folder(string name) => new() { Kind = VariableSourceKind.Folder, Name = name };

    /// <summary>The named environment.</summary>
    public static VariableSource Environment(string name) => new() { Kind = VariableSourceKind.Environment, Name = name };
}
