using SylaZa.Contracts.Layout;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Layout;

/// <summary>Reads the kept layout as laid out in a window <paramref name="WindowWidth"/> wide.</summary>
public sealed record GetWindowLayout(int WindowWidth) : IQuery<WindowLayoutAnswer>;

/// <summary>Keeps a new collection width, a new response share, or both; a null one stays as it was kept.</summary>
public sealed record SaveWindowLayout : ICommand<WindowLayoutAnswer>
{
    public int? CollectionWidth { get; init; }

    public double? ResponseShare { get; init; }

    /// <summary>The width of the window the change was made in, which bounds the collection width.</summary>
    public required int WindowWidth { get; init; }
}
