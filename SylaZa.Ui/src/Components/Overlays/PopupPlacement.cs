using System;

namespace SylaZa.Ui.Components.Overlays;

/// <summary>One viewport-relative rectangle used as the placement anchor (the opener's bounds).</summary>
public readonly record struct PopupBox(double Left, double Top, double Right, double Bottom);

/// <summary>
/// The measured popup plus the room it must fit in. The <em>caller measures</em>; this only
/// decides, so the placement stays a pure function with no interop shape in it.
/// </summary>
public sealed record PopupMeasure
{
    public required double Width { get; init; }
    public required double Height { get; init; }
    public required double ViewportWidth { get; init; }
    public required double ViewportHeight { get; init; }

    /// <summary>Keep-away from the viewport edge. It is never a hard cap.</summary>
    public required double Margin { get; init; }

    /// <summary>
    /// The opener's bounds. Supplied for the toggle menu; absent for a context menu, whose
    /// anchor is a point and therefore the whole fallback.
    /// </summary>
    public PopupBox? Anchor { get; init; }
}

/// <summary>
/// The single pure placement policy behind both menu kinds. An anchored overlay fits an
/// anchor <em>rectangle</em> and a context menu fits a <em>point</em>; with the popup's
/// size the rectangle is the degenerate one, so both go through one function. The whole
/// policy is below, deliberately: flip, then shift, then pin to the margin.
/// </summary>
public static class PopupPlacement
{
    /// <summary>
    /// Fit the popup into the viewport along each axis independently, the point (or the
    /// anchor) staying the reference in real coordinates. Pure, so the unit tests pin it.
    /// </summary>
    public static PopupPoint Fit(PopupMeasure measured, PopupPoint? point)
    {
        ArgumentNullException.ThrowIfNull(measured);
        // A point wins over Anchor; with neither, the margin corner is the start and the clamp
        // alone places it.
        var (left, above, right, below) = point is { } at
            ? (at.X, at.Y, at.X, at.Y)
            : measured.Anchor is { } box
                ? (box.Left, box.Top, box.Right, box.Bottom)
                : (measured.Margin, measured.Margin, measured.Margin, measured.Margin);

        // Horizontally it starts at the left edge and flips to end at the right; vertically it
        // opens below and flips above.
        return new PopupPoint(
            Side(left, right, measured.Width, measured.ViewportWidth, measured.Margin),
            Side(below, above, measured.Height, measured.ViewportHeight, measured.Margin));
    }

    /// <summary>
    /// One axis. Flip to the opposite side only when the far side does not overflow but
    /// the near one does; then keep the popup inside the viewport and at least margin.
    /// </summary>
    private static double Side(double after, double before, double size, double room, double margin)
    {
        var reversed = before - size;
        // A point at 700, size 200, room 800, margin 8: 900 exceeds 792 and 500 clears 8, so 500.
        var flipped = after + size > room - margin && reversed >= margin ? reversed : after;
        // Margin is applied last and wins when the popup is too big: size 900 in room 800 gives 8,
        // overflowing the far edge.
        return Math.Max(margin, Math.Min(flipped, room - margin - size));
    }
}
