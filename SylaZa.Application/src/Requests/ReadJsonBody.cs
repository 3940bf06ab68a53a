using System;
using System.Threading.Tasks;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Requests;

/// <summary>
///     Asks for the text of a JSON body to be read as its tree.
/// </summary>
/// <param name="Json">The text of the body.</param>
public sealed record ReadJsonBody(string Json) : IQuery<JsonBodyReading>;

/// <summary>
///     Reads the text of a JSON body as its tree.
/// </summary>
internal sealed class ReadJsonBodyHandler : IQueryHandler<ReadJsonBody, JsonBodyReading>
{
	/// <summary>
	///     Reads the text of the body as its tree.
	/// </summary>
	/// <param name="query">The text of the body.</param>
	/// <param name="cancellationToken">The token that signals cancellation.</param>
	/// <returns>The body's tree, or its not being one.</returns>
	public Task<JsonBodyReading> HandleAsync(ReadJsonBody query,
		CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(query);
		// The reading runs synchronously, and the task is already complete when it is returned.
		return Task.FromResult(RequestBodies.Read(query.Json));
	}
}
