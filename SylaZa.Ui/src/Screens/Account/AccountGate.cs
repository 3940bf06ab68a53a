namespace SylaZa.Ui.Screens.Account;

using System;
using System.Threading.Tasks;

using Jalronor.Sdk.Desktop.Updates;
using SylaZa.Ui.Components.Account;
using SylaZa.Ui.Components.Feedback;
using SylaZa.Ui.Components.Shell;
using SylaZa.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Feedback;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Identity.Contracts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

/// <summary>
/// The gate that stands before the product's own screens: it asks the
/// account engine where the person stands and turns each answer other than
/// an active plan into its screen — sign-in, no plan, unverified, or
/// unreachable.  Only an active standing passes the child content through.
///
/// <para>
/// A sign-in from this gate is answered in place: once the panel's answer
/// makes the standing active, the screen the person arrived at opens
/// without further navigation.
/// </para>
/// </summary>
public sealed partial class AccountGate : ComponentBase, IDisposable
{
    /// <summary>
    /// Held this long before the loader shows: a local check answers in
    /// milliseconds, and a first-render spinner that resolves before anyone
    /// could have read it prints as a flicker.
    /// </summary>
    public static readonly TimeSpan LoaderDelay = TimeSpan.FromMilliseconds(300);

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Inject]
    private ProductAccess Account { get; set; } = null!;

    [Inject]
    private JalronorSite Site { get; set; } = null!;

    [Inject]
    private UpdateCheck Check { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private TimeProvider Clock { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AccountGate> Text { get; set; } = null!;

    /// <summary>
    /// The engine's last answer; <c>Checking</c> until the first decision lands.
    /// </summary>
    private ProductStanding _standing = ProductStanding.Checking;
    private bool _loaderShown;
    private bool _busy;
    private string? _refusal;
    private string? _resent;

    /// <summary>Whether the signed-in person administers billing.</summary>
    private bool Administers => Account.AdministersBilling;

    private string StateName => _standing switch
    {
        ProductStanding.SignedOut => "signed-out",
        ProductStanding.NoActivePlan => "no-plan",
        ProductStanding.Unverified => "unverified",
        ProductStanding.FoundationUnreachable => "unreachable",
        _ => "checking",
    };

    /// <inheritdoc />
    public void Dispose() => Account.SignedOut -= SignedOutAsync;

    protected override void OnInitialized() => Account.SignedOut += SignedOutAsync;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        // The first render always paints the in-flight state: the loader shows once the hold elapses and then
        // stays for at least one more hold; the decision resolves into its panel the moment it lands.
        var deciding = OnTheWayUpAsync();
        var waited = Task.Delay(LoaderDelay, Clock);
        // Both tasks start together, so the hold runs alongside the decision; the loader appears
        // only when the decision is still pending after the hold, and a decision that lands first
        // never flashes it.
        if (await Task.WhenAny(deciding, waited) == waited && !deciding.IsCompleted)
        {
            _loaderShown = true;
            this.StateHasChanged();
            // Once shown, the loader stays for at least one more full hold even if the decision
            // lands right away, so it never blinks out the moment it appears.
            await Task.WhenAll(deciding, Task.Delay(LoaderDelay, Clock));
        }

        // The decision has already completed on both paths here, so this await only reads its
        // result; a fault from the engine surfaces from this line.
        _standing = await deciding;
        _loaderShown = false;
        this.StateHasChanged();
    }

    private Task<ProductStanding> OnTheWayUpAsync() => Account.StandingAsync();

    private async Task SignInAsync(SignInRequest request)
    {
        // One action at a time: a second click while a request is in flight is dropped, and the
        // panels disable their buttons from the same flag.
        if (_busy) return;
        _busy = true;
        _refusal = null;
        try
        {
            var answer = await Account.SignInAsync(request);
            // A refusal the engine explains is shown in its own words; only a refusal without
            // detail falls back to the generic text.
            _refusal = answer.Refusal switch
            {
                null => null,
                ProductRefusal.Unreachable => Text["Gate_SignIn_Unreachable"],
                ProductRefusal.InvalidCredential => Text["Gate_SignIn_InvalidCredential"],
                _ => answer.Detail ?? Text["Gate_SignIn_Refused"],
            };
            // The standing is read back after every answer, refused or not, so a successful
            // sign-in turns active and shows the child content in place.
            _standing = Account.Standing;
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task CheckAgainAsync()
    {
        if (_busy) return;
        _busy = true;
        try
        {
            // The previous resend message is cleared so it doesn't outlive the check that may move
            // the person off the verification screen.
            _resent = null;
            _standing = await Account.CheckAgainAsync();
        }
        finally
        {
            _busy = false;
        }
    }

    // The Try Again button's handler.
    private Task TryAgainAsync() => CheckAgainAsync();

    private async Task ResendAsync()
    {
        if (_busy) return;
        _busy = true;
        try
        {
            var answer = await Account.ResendVerificationAsync();
            _resent = answer.Refusal switch
            {
                null => Text["Gate_Unverified_Resent"],
                ProductRefusal.Unreachable => Text["Gate_Unreachable_Text"],
                _ => answer.Detail ?? Text["Gate_Unverified_NotResent"],
            };
        }
        finally
        {
            _busy = false;
        }
    }

    private Task SignOutAsync() => Account.SignOutAsync();

    /// <summary>
    /// The sign-out event can arrive outside the renderer's context, so the repaint is marshalled
    /// through InvokeAsync; the busy flag is reset in case an action was still pending.
    /// </summary>
    private async Task SignedOutAsync()
    {
        _standing = ProductStanding.SignedOut;
        _refusal = null;
        _resent = null;
        _busy = false;
        // Navigation returns to the root so that signing in again starts from the first screen.
        this.Navigation.NavigateTo("/", forceLoad: false, replace: false);
        await this.InvokeAsync(this.StateHasChanged);
    }
}
