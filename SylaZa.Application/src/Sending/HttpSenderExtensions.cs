namespace SylaZa.Application.Sending;

using SylaZa.Domain.Sending;

/// <summary>Conveniences over <see cref="IHttpSender"/> that depend on the outgoing-request value.</summary>
public static class HttpSenderExtensions
{
    /// <summary>Transmits without streaming anywhere.</summary>
    public static Task<SendOutcome> SendAsync(
        this IHttpSender sender,
        OutgoingRequest request,
        CancellationToken cancellationToken
    )
    {
        ArgumentNullException.ThrowIfNull(sender);
        // SendTransfer.None means no streaming. Only the sender is null-checked here; the request
        // is passed through unchecked.
        return sender.SendAsync(request, SendTransfer.None, cancellationToken);
    }
}
