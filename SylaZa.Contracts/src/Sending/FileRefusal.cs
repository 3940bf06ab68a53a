namespace SylaZa.Contracts.Sending;

/* Naming the file an answer could not be written to, and why. */
public sealed record FileRefusal
{
    /// <summary>
    /// Both are required, so a refusal always names a path and a reason.
    /// </summary>
    public required string Path { get; init; }
    public required FileRefusalReason Reason { get; init; }
}
