using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Contracts.Sending;

namespace SylaZa.Application.Scripts;

/// <summary>
/// The chain's running service: its depth and the per-call send.
/// </summary>
internal sealed record ScriptChain
{
    /// <summary>
    /// Required, so every chain is built with an explicit depth.
    /// </summary>
    public required int Depth { get; init; }

    /// <summary>
    /// Given a request id and a token, yields how that one send ended.
    /// </summary>
    public required Func<Guid, CancellationToken, Task<ChainedSend>> Run { get; init; }
}

/// <summary>
/// What a chained send amounted to: its answer, the response, the
/// request that drove it and its secrets.
/// </summary>
internal sealed record ChainedSend
{
    public required SendAnswer Answer { get; init; }

    /// <summary>
    /// Nullable, so a chained send may end with no response.
    /// </summary>
    public SylaZa.Domain.Sending.ReceivedResponse? Response { get; init; }

    public SylaZa.Domain.Sending.OutgoingRequest? Outgoing { get; init; }

    public IReadOnlyList<string> Secrets { get; init; } = [];
}
