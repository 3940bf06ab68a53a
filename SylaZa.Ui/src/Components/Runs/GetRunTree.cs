using System.Linq;
using SylaZa.Application.Runs;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// What a run's tree looks like now: every step the run has written, the ids of the
/// branches reading it expanded, and whether it has ended.
///
/// A query, though it runs while the run is still going: nothing about the run's
/// trail changes from asking.
/// </summary>
[NotCountedAsFeature]
public sealed record GetRunTree(Guid RunId) : IQuery<RunTree>
{
    /// <summary>Which branches are open already.</summary>
    public IReadOnlySet<string> Expanded { get; init; }
}

internal sealed class GetRunTreeHandler : IQueryHandler<GetRunTree, RunTree>
{
    private readonly IDispatcher _dispatcher;
    private readonly RunTrees _trees;
    private readonly IStringLocalizer<RunReportView> _text;

    public GetRunTreeHandler(
        IDispatcher dispatcher, RunTrees trees, IStringLocalizer<RunReportView> text)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);
        ArgumentNullException.ThrowIfNull(trees);
        ArgumentNullException.ThrowIfNull(text);

        _dispatcher = dispatcher;
        _trees = trees;
        _text = text;
    }

    public async Task<RunTree> HandleAsync(GetRunTree query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The lane and the layout are per run; the layout remembers how many steps it has laid
        // already.
        var (lane, layout) = _trees.Of(query.RunId);

        // One caller at a time per run: laying out is shared work, and a caller that waited
        // out the other lays out only what landed afterward.
        await lane.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Only steps after layout.Laid are read, so each call fetches what landed since the
            // last one.
            var steps = await _dispatcher.QueryAsync(
                new GetRunSteps(query.RunId, layout.Laid), cancellationToken).ConfigureAwait(false);

            return layout.LayOut(steps, query.Expanded, _text);
        }
        finally
        {
            // Released in finally so a cancelled or failing caller never blocks the next one for
            // this run.
            lane.Release();
        }
    }
}
