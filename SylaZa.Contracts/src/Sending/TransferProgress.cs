namespace SylaZa.Contracts.Sending;

/// <summary>Progress of a transfer in flight, in bytes. A total that is not known
/// is null.</summary>
public sealed record TransferProgress
{
    /// <summary>How much has been written.</summary>
    public long Sent { get; init; }

    /// <summary>How much there is to write — <c>null</c> when unknown.</summary>
    public long? ToSend { get; init; }

    /// <summary>Whether the response has begun.</summary>
    public bool Receiving { get; init; }

    /// <summary>How much has been read.</summary>
    public long Received { get; init; }

    /// <summary>How much there should be — <c>null</c> when unknown.</summary>
    public long? ToReceive { get; init; }
}
