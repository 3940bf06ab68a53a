namespace SylaZa.Contracts.Sending;

/* The answer a send left behind, as the view holds it: the shared
   received answer plus when it was received. */
public sealed record KeptAnswer
{
    public required ReceivedAnswer Response { get; init; }
    /// <summary>
    /// Keeps its offset from UTC, not just the instant.
    /// </summary>
    public required DateTimeOffset ReceivedAt { get; init; }
}
