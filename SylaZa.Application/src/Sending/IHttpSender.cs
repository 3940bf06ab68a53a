/*
 * Declares sending one outgoing request along with its transfer argument, which yields a send
 * outcome.
 */
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Sending
{
    /// <summary>Sends one request over HTTP.</summary>
    public interface IHttpSender
    {
        Task<SendOutcome> SendAsync(OutgoingRequest request, SendTransfer transfer, CancellationToken cancellationToken);
    }
}
