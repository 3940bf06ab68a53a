using System.Threading;
using System.Threading.Tasks;

namespace SylaZa.Application.Sending
{
    /// <summary>Where a send finds the settings its connection's made under.</summary>
    public interface ISendOptionsSource
    {
        /// <summary>
        /// The settings a send's connection is made under.
        /// </summary>
        ValueTask<SendOptions> CurrentAsync(CancellationToken cancellationToken);
    }
}
