using SylaZa.Contracts.Layout;
using SylaZa.Domain.Layout;

namespace SylaZa.Application.Layout;

/// <summary>
/// The limits an answer carries, in the two situations one of them is asked: before the window has measured itself, and once it has.
/// </summary>
public static class WindowLayoutLimits
{
    /// <summary>The layout before the window has measured itself.</summary>
    public static WindowLayoutAnswer Unmeasured(int collectionWidth, double responseShare)
    {
        var layout = WindowLayout.Restore(collectionWidth, responseShare);
        // With no window width yet, the maximum is the kept width but never under 180, so a kept
        // width of 120 still allows 180.
        var maximum = Math.Max(WindowLayout.MinimumCollectionWidth, layout.CollectionWidth);
        // The 300 is only a placeholder width; the collection width and maximum are set afterwards
        // so the measuring window does not clip the kept width.
        return WindowLayoutTranslation.Answer(layout, windowWidth: 300) with { CollectionWidth = maximum, MaximumCollectionWidth = maximum };
    }

    /// <summary>The layout of a window this wide.</summary>
    public static WindowLayoutAnswer In(int windowWidth, int collectionWidth, double responseShare) => WindowLayoutTranslation.Answer(WindowLayout.Restore(collectionWidth, responseShare), windowWidth);

    /// <summary>The layout of a window that has never been laid out before.</summary>
    public static WindowLayoutAnswer Default { get; } = Unmeasured(WindowLayout.DefaultCollectionWidth, WindowLayout.DefaultResponseShare);
}
