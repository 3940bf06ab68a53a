/*
 * Immutable history records in which a sent entry bundles its own Id and send time with a summary,
 * the request draft and the send answer.
 */
using System;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;

namespace SylaZa.Contracts.History;

public sealed record SentEntry
{
	public required Guid Id { get; init; }
	public required SentSummary Summary { get; init; }
	public required RequestDraft Draft { get; init; }
	public required SendAnswer Answer { get; init; }
	public required DateTimeOffset SentAt { get; init; }
}

public sealed record SentSummary
{
	/// <summary>
	/// RequestId is a separate value from the entry's own Id.
	/// </summary>
	public required Guid RequestId { get; init; }
	public Guid? FolderId { get; init; }
	public required string Name { get; init; }
	public required RequestMethod Method { get; init; }
	public required string Url { get; init; }
	public required string Address { get; init; }
	/// <summary>
	/// StatusCode and Failure are both nullable, and nothing here requires exactly one of them to
	/// be set.
	/// </summary>
	public int? StatusCode { get; init; }
	public SendFailureReason? Failure { get; init; }
	public string? EnvironmentName { get; init; }
}
