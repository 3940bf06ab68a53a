/*
 * Describes where one send sits in a run: its iteration among the count, the request's name, and
 * the variables it shares with later sends.
 */
using System;
using SylaZa.Domain.Runs;

namespace SylaZa.Application.Sending;

/// <summary>Where a send stands within a run.</summary>
public sealed class SendingInRun
{
	public required int Iteration { get; init; }

	public required int IterationCount { get; init; }

	public required string RequestName { get; init; }

	public required RunVariables Variables { get; init; }

	public IterationRow Data { get; init; }

	/// <summary>
	/// Only code in this assembly can set it, after construction.
	/// </summary>
	public Guid? HistoryEntry { get; internal set; }

	internal SendReadings Readings { get; init; }
}
