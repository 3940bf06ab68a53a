namespace SylaZa.Contracts.Scripts;

/// <summary>One member offered for completion: its name and the shape it is called with.</summary>
public sealed record ScriptMember
{
    /// <summary>The name, which is also what is inserted.</summary>
    public required string Name { get; init; }

    /// <summary>The call shape shown beside the name, such as <c>get(name)</c>.</summary>
    public required string Call { get; init; }
}
