using System;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using Jalronor.Sdk.Application.Commands;

namespace SylaZa.Application.Sending;

/// <summary>Sends one draft.</summary>
/// <param name="Draft">The request as it stands.</param>
public sealed record SendRequest(RequestDraft Draft) : ICommand<SendAnswer>
{
    /// <summary>The saved collection record to send against, when given.</summary>
    public Guid? CollectionId { get; init; }

    /// <summary>The saved request this send belongs to, when given.</summary>
    public Guid? RequestId { get; init; }

    /// <summary>Observes transfer milestones of this send.</summary>
    public IProgress<TransferProgress>? Progress { get; init; }

    /// <summary>The batch run this send is part of, when there is one.</summary>
    public SendingInRun? InRun { get; init; }
}
