using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Responses
{
    /// <summary>The responses kept per request.</summary>
    public interface IResponseStore
    {
        /// <summary>Keeps a response.</summary>
        Task KeepAsync(SavedProjectId collection, RequestId request, KeptResponse response, CancellationToken cancellationToken);

        /// <summary>Opens a body to be written as it is received.</summary>
        Task<IIncomingBody> ReceiveBodyAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken);

        /// <summary>Keeps a response together with a body opened by <see cref="ReceiveBodyAsync(SavedProjectId,RequestId,CancellationToken)"/>.</summary>
        Task KeepAsync(SavedProjectId collection, RequestId request, KeptResponse response, IIncomingBody body, CancellationToken cancellationToken);

        /// <summary>What's kept of a request's response.</summary>
        Task<KeptResponse> ReadAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken);

        /// <summary>Opens the kept body of a request's response.</summary>
        Task<Stream> ReadBodyAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken);

        /// <summary>Forgets what's kept of a request's response.</summary>
        Task ForgetAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken);

        /// <summary>Forgets what's kept of a few requests' responses.</summary>
        Task ForgetAsync(SavedProjectId collection, IReadOnlyCollection<RequestId> requests, CancellationToken cancellationToken);

        /// <summary>Forgets all of a collection's responses.</summary>
        Task ForgetAsync(SavedProjectId collection, CancellationToken cancellationToken);
    }

    /// <summary>A response body being written as it is received.</summary>
    public interface IIncomingBody : IAsyncDisposable
    {
        /// <summary>The stream the body is written to.</summary>
        Stream Content { get; }
    }
}
