namespace SylaZa.Contracts.Scripts;

/// <summary>
///     One <c>console.*</c> call a script made, or one request it sent: the level, the text and
///     the script it came from.
/// </summary>
public sealed record ScriptConsoleLine
{
    /// <summary>The console method called.</summary>
    public required ScriptConsoleLevel Level { get; init; }

    /// <summary>The line as written.</summary>
    public required string Text { get; init; }

    /// <summary>Which script wrote the line.</summary>
    public ScriptOrigin Origin { get; init; } = ScriptOrigin.Request;

    /// <summary>The request the script sent, when the line reports one; null otherwise.</summary>
    public ScriptSentRequest? Sent { get; init; }
}
