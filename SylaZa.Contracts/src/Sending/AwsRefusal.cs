namespace SylaZa.Contracts.Sending;

/* A refusal answered by an AWS route, with its reason. */
public sealed record AwsRefusal
{
    /// <summary>
    /// Always given; Detail may be null.
    /// </summary>
    public required AwsRefusalReason Reason { get; init; }

    /* Optional text accompanying the refusal. */
    public string? Detail { get; init; }
}
