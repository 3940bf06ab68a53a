namespace SylaZa.Contracts.Scripts;

/// <summary>
///     The markup a script asked to visualize and the data it is rendered against.
/// </summary>
public sealed record ScriptVisualization
{
#pragma warning disable CS8618 // 'required' members are initialized by the object initializer.
    public required string Template { get; init; }

    public required string Data { get; init; }
#pragma warning restore CS8618
}
