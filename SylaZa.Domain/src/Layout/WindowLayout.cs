namespace SylaZa.Domain.Layout;

/// <summary>The persisted geometry of the main window — where the splitters are.
/// <para>Two independent dimensions. The collection pane has a width
/// (<see cref="CollectionWidth"/>). The centre body is split between the
/// request pane and the response pane by <see cref="ResponseShare"/>, the share
/// the response pane takes — a share rather than a width because the request
/// pane fills whatever the response pane leaves: the two always add up to the
/// body, so dragging the splitter moves one number and never has to reason
/// about the other.</para>
/// <para>Plain state: the bounds are applied on the way in
/// (<see cref="Restore"/> bounds the share, <see cref="WithCollectionWidth"/>
/// and <see cref="WithResponseShare"/> bound what they set), and the shell asks
/// <see cref="CollectionWidthIn"/> when it renders — the window can be
/// narrower than it was when the width was asked for, and the bounds must
/// hold without losing the stored width.</para>
/// </summary>
public sealed record WindowLayout
{
    /// <summary>The lowest width the collection pane may be dragged to. The
    /// proportional collection cap only applies above this.</summary>
    public const int MinimumCollectionWidth = 180;

    /// <summary>The widest share of the current window the collection pane may take;
    /// the remaining forty per cent is left to the request/response body.</summary>
    public const double MaximumCollectionShare = 0.6;

    /// <summary>The collection pane's width on first run, with no remembered layout.</summary>
    public const int DefaultCollectionWidth = 300;

    /// <summary>The smallest share of the body the response pane may be dragged to:
    /// a fifth stays readable without taking the request pane's editors apart.</summary>
    public const double MinimumResponseShare = 0.2;

    /// <summary>The largest share the response pane may be dragged to — mirrored, so the
    /// request pane keeps the same fifth and neither is ever dragged away.</summary>
    public const double MaximumResponseShare = 0.8;

    /// <summary>The first-run body proportion: an even split, so neither pane is favoured
    /// over the other before there is anything to favour.</summary>
    public const double DefaultResponseShare = 0.5;

    /// <summary>Records a layout whose widths have not yet been clamped to the window:
    /// use <see cref="Restore"/> for a persisted layout or
    /// <see cref="WithCollectionWidth"/> for a drag giving a new target width.</summary>
    private WindowLayout(int collectionWidth, double responseShare)
    {
        // Stored as given, not clamped: Restore passes a persisted width through untouched, so
        // CollectionWidth may sit below the floor or above any window's cap.
        CollectionWidth = collectionWidth;
        // Always between 0.2 and 0.8, because every caller passes the value through Share or uses
        // the 0.5 default. A share that is not finite becomes 0.5.
        ResponseShare = responseShare;
    }

    /// <summary>The widest the collection pane may be in a window of this width: the
    /// proportional cap, and never narrower than its floor. The floor wins
    /// below it.</summary>
    public static int MaximumCollectionWidthIn(int windowWidth) =>
        Math.Max(MinimumCollectionWidth, (int)Math.Floor(windowWidth * MaximumCollectionShare));

    /// <summary>The collection pane's width as it will be rendered in a window these
    /// many logical pixels wide: the stored width with the bounds applied —
    /// the floor up, the proportional cap down. The stored width itself is
    /// left unchanged.</summary>
    public int CollectionWidthIn(int windowWidth) =>
        Math.Clamp(CollectionWidth, MinimumCollectionWidth, MaximumCollectionWidthIn(windowWidth));

    /// <summary>
    /// This is the requested width, not the rendered one; use CollectionWidthIn to get that. A
    /// stored 900 renders as 600 in a 1000-pixel window (the floor of 0.6 × 1000) and as 900 again
    /// at 1600 (where the cap is 960). Math.Clamp cannot throw on these bounds because the cap
    /// never drops below 180: at a width of 250 the cap is max(180, 150) = 180, and a zero or
    /// negative window width also gives 180.
    /// </summary>
    public int CollectionWidth { get; }
    /// <summary>
    /// The request pane takes the rest of the body, so a share of 0.3 leaves it 0.7 and the two
    /// always add up to one.
    /// </summary>
    public double ResponseShare { get; }

    /// <summary>Reads a persisted layout back: the window has not been shown yet, so
    /// the collection width asked for is kept as it is; only the response
    /// share is bounded.</summary>
    public static WindowLayout Restore(int collectionWidth, double responseShare) =>
        new WindowLayout(collectionWidth, Share(responseShare));

    /// <summary>The same layout with the collection pane asking for a new width — a
    /// splitter drag's target, with the bounds applied in a window
    /// <paramref name="windowWidth"/> wide (see <see cref="CollectionWidthIn"/>).
    /// No other dimension is disturbed: dragging this splitter is dragging
    /// this pane.</summary>
    public WindowLayout WithCollectionWidth(int width, int windowWidth) =>
        new(Math.Clamp(width, MinimumCollectionWidth, MaximumCollectionWidthIn(windowWidth)), ResponseShare);

    /// <summary>The same layout with the response pane's share of the body set — the
    /// splitter drag. The bounds are applied here, so the stored number always
    /// builds a splitter in range.</summary>
    public WindowLayout WithResponseShare(double share) =>
        new(CollectionWidth, Share(share));

    /// <summary>The response pane's share with the bounds applied, and an even split
    /// for anything unusable: a share that is not a finite number is no
    /// request — answering it with a fifth would move the pane for nothing.</summary>
    private static double Share(double share) =>
        double.IsFinite(share)
            ? Math.Clamp(share, MinimumResponseShare, MaximumResponseShare)
            : DefaultResponseShare;

    /// <summary>The layout of a first run, from the defaults: the default collection
    /// width and an even split of the body. No stored layout, so no clamping.</summary>
    public static WindowLayout Default { get; } =
        new(DefaultCollectionWidth, DefaultResponseShare);
}
