using SylaZa.Contracts.Layout;
using SylaZa.Domain.Layout;

namespace SylaZa.Application.Layout;

/// <summary>The domain layout in the protocol's terms, with the window's limits put onto it.</summary>
internal static class WindowLayoutTranslation
{
    /// <summary>So <paramref name="layout"/> laid out in a window <paramref name="windowWidth"/> wide, with the limits it is held to.</summary>
    public static WindowLayoutAnswer Answer(WindowLayout layout, int windowWidth) => new()
    {
        CollectionWidth = layout.CollectionWidthIn(windowWidth),
        KeptCollectionWidth = layout.CollectionWidth,
        MinimumCollectionWidth = WindowLayout.MinimumCollectionWidth,
        MaximumCollectionWidth = WindowLayout.MaximumCollectionWidthIn(windowWidth),
        DefaultCollectionWidth = WindowLayout.DefaultCollectionWidth,

        ResponseShare = layout.ResponseShare,
        MinimumResponseShare = WindowLayout.MinimumResponseShare,
        MaximumResponseShare = WindowLayout.MaximumResponseShare,
        DefaultResponseShare = WindowLayout.DefaultResponseShare,
    };
}
