using System.Globalization;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Microsoft.JSInterop;

using Jalronor.Sdk.Ui.Components.Shell;

namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// A draggable handle that splits the space between two panels - a bar between stacked
/// ones, a rail between side-by-side ones - and lets the user choose how it's shared.
/// </summary>
/// <remarks>
/// Pure: it knows nothing about what it splits, only the <see cref="Value" /> it is given,
/// its travel between <see cref="Minimum" /> and <see cref="Maximum" />, and the scale
/// that value is kept in. It keeps its value nowhere of its own: it reports what the
/// user chose through <see cref="ValueChanged" /> and <see cref="OnCommit" />.
/// <para />
/// Its front role is the <c>separator</c> ARIA pattern, with the keyboard (arrow keys to
/// move, Shift for a bigger step) and the double-click-to-reset it owes.
/// The movement itself needs pointer capture, which the browser hands out only to an
/// element's own events, so the gesture runs client-side in Splitter.razor.js and calls
/// back through <see cref="DragAsync" /> and <see cref="DropAsync" />.
/// </remarks>
public sealed class Splitter : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The keyboard's step, in pixels.
    /// </summary>
    public const double Step = 16;

    /// <summary>The keyboard's bigger step, with Shift held.</summary>
    public const double LargeStep = 64;

    /// <summary>
    /// The collocated module, served from the library's static web assets path; this is the path
    /// the import in OnAfterRenderAsync loads.
    /// </summary>
    private const string TheScript = "./_content/SylaZa.Ui/Components/Shell/Splitter.razor.js";

    private const string Scope = "b-6j7h57hfs2";

    // How long there must be no further key press before a keyboard change is
    // committed. Every key press extends it.
    internal static readonly TimeSpan TheQuiet = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// The separator's accessible name.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Label { get; set; }

    /// <summary>
    /// Where the handle sits, and so which way it resizes: a <see cref="SplitterOrientation.Horizontal" /> splitter is
    /// dragged up and down between things stacked.
    /// </summary>
    [Parameter]
    public SplitterOrientation Orientation { get; set; }

    /// <summary>The scale <see cref="Value" /> is kept in - and <see cref="ValueChanged" /> given, back.</summary>
    [Parameter]
    public SplitterScale Scale { get; set; }

    /// <summary>
    /// Whether moving the handle forward lowers <see cref="Value" /> instead of raising it.
    /// </summary>
    [Parameter]
    public bool Reversed { get; set; }

    /// <summary>
    /// Where the handle sits.
    /// </summary>
    [Parameter]
    public double Value { get; set; }

    /// <summary>The least <see cref="Value" /> may fall to, in the same scale.</summary>
    [Parameter]
    public double Minimum { get; set; }

    /// <summary>The most <see cref="Value" /> may climb to, in the same scale.</summary>
    [Parameter]
    public double Maximum { get; set; }

    /// <summary>The value a double-click resets the handle to.</summary>
    [Parameter]
    public double Default { get; set; }

    /// <summary>
    /// Raised as <see cref="Value" /> changes, in its own scale.
    /// </summary>
    [Parameter]
    public EventCallback<double> ValueChanged { get; set; }

    /// <summary>
    /// Raised once a gesture that moved <see cref="Value" /> is over, to be made durable.
    /// </summary>
    [Parameter]
    public EventCallback<double> OnCommit { get; set; }

    [Inject]
    private IJSRuntime Script { get; set; } = null!;

    [Inject]
    private TimeProvider Clock { get; set; } = null!;

    private ElementReference _element;
    private DotNetObjectReference<Splitter>? _self;

    // Null until OnAfterRenderAsync has imported the script module.
    private IJSObjectReference? _script;

    // Rearmed by every key press, so it runs TheQuiet after the last of a run - a
    // drag commits itself from the pointer-up, not from here - see KeepOnceQuiet.
    private ITimer? _quiet;

    // The handle's current value, and what a drag started from: each DragAsync is the
    // distance travelled since the grab, not worth anything by itself.
    private double _current;
    /// <summary>
    /// Null when no drag is in progress; DragAsync and DropAsync do nothing without a Grab first.
    /// </summary>
    private double? _grabbed;
    /// <summary>
    /// The rail's length in pixels as last reported through Measured; 0 until the script reports
    /// it.
    /// </summary>
    private double _extent;

    /// <summary>The pixels of screen one unit of <see cref="Value" /> is worth right now, or <c>0</c>.</summary>
    /// <remarks>
    /// A share is a fraction of the rail, so moving it costs pixels in proportion to the
    /// rail's length. Before the rail has been measured that is <c>0</c>, and neither a
    /// drag nor a key moves the handle.
    /// </remarks>
    private double PixelsPerUnit => Scale == SplitterScale.Share ? _extent : 1;

    /// <summary>A drag began at this value.</summary>
    [JSInvokable]
    public void Grab() => _grabbed = _current;

    /// <summary>The handle has been dragged this many pixels since it was grabbed.</summary>
    /// <remarks>
    /// Measured from where the drag began rather than from the last move, and clamped to
    /// the travel between <see cref="Minimum" /> and <see cref="Maximum" />.
    /// </remarks>
    [JSInvokable]
    public Task DragAsync(double pixels) =>
        _grabbed is not { } grabbed || PixelsPerUnit <= 0 ? Task.CompletedTask : MoveAsync(grabbed + Along(pixels));

    /// <summary>The drag is over.</summary>
    [JSInvokable]
    public async Task DropAsync()
    {
        // A drop with no matching grab is ignored, so it never commits.
        if (_grabbed is not { } grabbed)
        {
            return;
        }

        _grabbed = null;
        // A drag that ends where it started commits nothing. For example, a grab at 0.4 that
        // returns to 0.4 raises no OnCommit.
        if (_current != grabbed)
        {
            await OnCommit.InvokeAsync(_current);
        }
    }

    /// <summary>The rail's length in pixels - how the share's <see cref="PixelsPerUnit" /> is measured.</summary>
    [JSInvokable]
    public void Measured(double extent) => _extent = extent;

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // Commits any pending keyboard run first, so the timer's late callback can't reach a
        // disposed component and the last change isn't lost.
        await KeepWhatIsWaitingAsync();

        if (_script is not null)
        {
            try
            {
                await _script.InvokeVoidAsync("release", _element);
                await _script.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // The circuit went first; there is nothing left to release.
            }
        }

        _self?.Dispose();
    }

    /// <summary>
    /// Each parameter pass resets the working value to what the host holds. The host must feed
    /// ValueChanged back into Value, or the next render snaps the handle back.
    /// </summary>
    protected override void OnParametersSet() => _current = Value;

    /// <summary>
    /// The element reference exists only after the first render, so attaching has to wait until
    /// then and runs once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        _self = DotNetObjectReference.Create(this);
        _script = await Script.InvokeAsync<IJSObjectReference>("import", TheScript);
        if (_script is not null)
        {
            await _script.InvokeVoidAsync(
                "attach", _element, _self, Orientation == SplitterOrientation.Vertical);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class",
            "splitter " + (Orientation == SplitterOrientation.Vertical ? "splitter-vertical" : "splitter-horizontal"));
        builder.AddAttribute(2, "role", "separator");
        builder.AddAttribute(3, "tabindex", "0");
        builder.AddAttribute(4, "aria-label", Label);
        builder.AddAttribute(5, "aria-orientation",
            Orientation == SplitterOrientation.Vertical ? "vertical" : "horizontal");
        // aria values use the same reading as Read; a share of 0.25 is announced as 25.
        builder.AddAttribute(6, "aria-valuenow", Read(Value));
        builder.AddAttribute(7, "aria-valuemin", Read(Minimum));
        builder.AddAttribute(8, "aria-valuemax", Read(Maximum));
        builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        builder.AddAttribute(10, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetAsync));
        builder.AddAttribute(11, Scope);
        builder.AddElementReferenceCapture(12, element => _element = element);
        builder.CloseElement();
    }

    private async Task KeyAsync(KeyboardEventArgs key)
    {
        // Only the arrows along the split's axis move it: left and right for a vertical rail, up
        // and down for a horizontal bar. Every other key is ignored.
        var along = (Orientation, key.Key) switch {
            (SplitterOrientation.Vertical, "ArrowRight") or
                (SplitterOrientation.Horizontal, "ArrowDown") => 1,
            (SplitterOrientation.Vertical, "ArrowLeft") or
                (SplitterOrientation.Horizontal, "ArrowUp") => -1,
            _ => 0
        };

        if (along == 0 || PixelsPerUnit <= 0)
        {
            return;
        }

        // In Share scale with a 400 px rail, Step moves the value 16/400 = 0.04, and Shift moves
        // it 64/400 = 0.16.
        await MoveAsync(_current + Along(along * (key.ShiftKey ? LargeStep : Step)));
        KeepOnceQuiet();
    }

    private async Task ResetAsync()
    {
        // Cancels any pending keyboard commit, because the reset commits on its own right below.
        _quiet?.Dispose();
        _quiet = null;
        await MoveAsync(Default);
        // Commits even when the value was already at Default and MoveAsync reported no change.
        await OnCommit.InvokeAsync(_current);
    }

    private async Task MoveAsync(double value)
    {
        // The upper bound is at least Minimum, because Math.Clamp throws when its minimum exceeds
        // its maximum. A Maximum below Minimum therefore pins the value to Minimum.
        var clamped = Math.Clamp(value, Minimum, Math.Max(Minimum, Maximum));
        if (clamped == _current)
        {
            return; // An end of the travel: no further change to report.
        }

        _current = clamped;
        await ValueChanged.InvokeAsync(clamped);
    }

    // A keyboard change has no gesture that visibly ends, so each key press re-arms
    // the timer, and the last shot commits the whole run once the user stops pressing.
    private void KeepOnceQuiet()
    {
        _quiet?.Dispose();
        // A one-shot timer with no period. Its callback runs on the timer's thread, so it is
        // marshalled back through InvokeAsync before it touches component state.
        _quiet = Clock.CreateTimer(
            _ => _ = InvokeAsync(KeepWhatIsWaitingAsync), null, TheQuiet, Timeout.InfiniteTimeSpan);
    }

    // Commits what a pending keyboard run changed, if one is waiting; nothing otherwise.
    private async Task KeepWhatIsWaitingAsync()
    {
        if (_quiet is null)
        {
            return;
        }

        _quiet.Dispose();
        _quiet = null;
        await OnCommit.InvokeAsync(_current);
    }

    /// <summary>
    /// Pixels to Value units; Reversed flips the sign. Callers check PixelsPerUnit &gt; 0 first, so
    /// the division never divides by zero.
    /// </summary>
    private double Along(double pixels) => (Reversed ? -pixels : pixels) / PixelsPerUnit;

    // The number the ARIA pattern reads: a share as a whole percentage, anything else
    // rounded to a whole number.
    private string Read(double value) =>
        Math.Round(Scale == SplitterScale.Share ? value * 100 : value).ToString(CultureInfo.InvariantCulture);
}
