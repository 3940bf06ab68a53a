using System;
using System.IO;

namespace SylaZa.Application.Sending;

using SylaZa.Contracts.Sending;

/// <summary>The transfer a send takes part in: the body and its caps.</summary>
public sealed record SendTransfer
{
    /// <summary>The next body to send; null for none.</summary>
    public Stream? Body { get; init; }

    /// <summary>Receives the transfer's progress; null for none.</summary>
    public IProgress<TransferProgress>? Progress { get; init; }

    /// <summary>Reads the body stops at; null for no cap.</summary>
    public long? MostRead { get; init; }

    /// <summary>Sends with no body and no caps.</summary>
    public static SendTransfer None { get; } = new();
}
