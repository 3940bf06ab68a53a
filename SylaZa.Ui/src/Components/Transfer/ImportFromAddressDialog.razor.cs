using SylaZa.Application.Transfer;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Contracts.Transfer;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Transfer;

/// <summary>
/// Asks for the address of a shared collection. <i>Get</i> downloads it and hands it up to be
/// merged; <i>Cancel</i> drops a pending download and dismisses the dialog.
/// </summary>
public sealed partial class ImportFromAddressDialog : ComponentBase, IDisposable
{
    /// <summary>The sign-in schemes the download can carry: none, basic, a bearer token or an API key.</summary>
    private static readonly IReadOnlySet<AuthType> Offered = new HashSet<AuthType>
    {
        AuthType.None,
        AuthType.Basic,
        AuthType.Bearer,
        AuthType.ApiKey,
    };

    /// <summary>Ties the label to the field; unique per instance.</summary>
    private readonly string _addressId = $"import-address-{Guid.NewGuid():N}";

    private bool _authOpen;
    private string _address = string.Empty;
    private AuthDraft _auth = AuthDraft.None;
    private bool _fetching;
    private ImportSourceRefusal? _refusal;
    private CancellationTokenSource? _download;

    /// <summary>Called with the shared collection that was read, to be merged.</summary>
    [Parameter] public EventCallback<ImportedCollection> OnRead { get; set; }

    /// <summary>Overrides the dialog's own title; a flow that applies the collection names it itself.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>Dismisses the dialog.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private IDispatcher Dispatcher { get; set; } = default!;
    [Inject] private IStringLocalizer<ImportFromAddressDialog> Text { get; set; } = default!;

    /// <summary>What was wrong with the attempt, in the dialog's own words.</summary>
    private Said? Refused => _refusal?.Reason switch
    {
        ImportSourceRefusalReason.AddressRefused => new Said("ImportFromAddressDialog_AddressRefused"),
        ImportSourceRefusalReason.AuthRefused => new Said("ImportFromAddressDialog_AuthRefused"),
        ImportSourceRefusalReason.Status => new Said("ImportFromAddressDialog_Status", _refusal.StatusCode ?? 0, _refusal.ReasonPhrase ?? string.Empty),
        ImportSourceRefusalReason.Failed when _refusal.Failure is { } failed => new Said("ImportFromAddressDialog_Failed", FailureOf(failed)),
        ImportSourceRefusalReason.TooLarge when _refusal is { LimitMegabytes: var megabytes } => new Said("ImportFromAddressDialog_TooLarge", megabytes ?? 0),
        ImportSourceRefusalReason.AnEnvironment => new Said("ImportFromAddressDialog_AnEnvironment"),
        null => null,
        _ => new Said("ImportFromAddressDialog_NotACollection"),
    };

    /// <summary>An address refusal is shown on the field rather than in the hint below it.</summary>
    private bool AddressRefused => _refusal?.Reason is ImportSourceRefusalReason.AddressRefused;

    /// <summary>The reason a failed attempt failed, exposed on the hint.</summary>
    private SendFailureReason? FailureReason => _refusal is { Reason: ImportSourceRefusalReason.Failed, Failure: { } failure } ? failure.Reason : null;

    public void Dispose()
    {
        // Disposing with a download pending cancels it before the source is released, so the
        // pending query sees the cancellation.
        _download?.Cancel();
        _download?.Dispose();
    }

    private void Typed(string address)
    {
        _address = address;
        // Any edit clears the refusal shown, so a stale reason never sits next to a changed
        // address.
        _refusal = null;
    }

    private void Authenticated(AuthDraft auth)
    {
        _auth = auth;
        // A changed sign-in can turn a refused download into a good one, so its reason is cleared
        // as well.
        _refusal = null;
    }

    /// <summary>
    /// Downloads the collection at the address and hands it up; an attempt that cannot be read
    /// stays open with why it failed, so the address can be put right and tried again.
    /// </summary>
    private async Task FetchAsync()
    {
        // Fetch is both the submit and the button action, so a second press while a download is
        // pending is ignored rather than starting another one.
        if (_fetching)
        {
            return;
        }

        _fetching = true;
        _refusal = null;
        // A source is made for each attempt and released in the finally block, so once the attempt
        // ends, Cancel and Dispose find null and do nothing.
        _download = new CancellationTokenSource();
        try
        {
            var read = await Dispatcher.QueryAsync(new FetchImportSource(_address, _auth), _download.Token);
            // Cancel closes the dialog without the answer being applied; a download that completes
            // after it is dropped here instead of being handed up or shown as a refusal.
            if (_download.IsCancellationRequested)
            {
                return;
            }

            // A collection that was read closes the attempt with no refusal; the parent decides
            // whether the dialog stays open.
            if (read.Collection is { } collection)
            {
                await OnRead.InvokeAsync(collection);
                return;
            }

            // Reached only when nothing was read; the refusal stays until the address or the
            // sign-in is edited or another attempt starts.
            _refusal = read.Refusal;
        }
        finally
        {
            _fetching = false;
            _download.Dispose();
            _download = null;
        }
    }

    /// <summary>Cancels a pending download and dismisses the dialog.</summary>
    private Task CancelAsync()
    {
        // Only requests the cancellation; FetchAsync still releases the source when the query
        // returns.
        _download?.Cancel();
        return OnClose.InvokeAsync();
    }

    /// <summary>
    /// Says what a failed attempt failed at, in the dialog's own sentence around the facts the
    /// answer carries (the host, the port).
    /// </summary>
    private string FailureOf(FailedAnswer failure) => failure.Reason switch
    {
        SendFailureReason.HostNotFound => Text["ImportFromAddressDialog_Failed_HostNotFound", failure.Host ?? string.Empty].Value,
        SendFailureReason.ConnectionRefused => Text["ImportFromAddressDialog_Failed_ConnectionRefused", failure.Host ?? string.Empty, failure.Port ?? 0].Value,
        SendFailureReason.TimedOut or SendFailureReason.Stalled => Text["ImportFromAddressDialog_Failed_TimedOut"].Value,
        SendFailureReason.Certificate => Text["ImportFromAddressDialog_Failed_Certificate", failure.Host ?? string.Empty].Value,
        _ => failure.Message ?? failure.Detail ?? Text["ImportFromAddressDialog_Failed_Other"].Value,
    };
}
