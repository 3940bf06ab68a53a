/*
 * Declares a stream query whose results are ScheduledRunEnded items.
 */
using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Runs;

public sealed record WatchScheduledRunsEnded : IStreamQuery<ScheduledRunEnded>;
