/*
 * A hand-built Blazor dialog that edits a host name and a TLS client identity, runs checks through
 * the dispatcher, and hands a new ClientCertificateRow to OnSave. OnParametersSet seeds the state
 * from Row. The typing handlers keep that state current, and TlsFields reports each edited field
 * to ChangedAsync, which asks which refusals to show. OkAsync first checks the fields, then checks
 * that the certificate can be read, and focuses the first refused input. Host refusals stay hidden
 * until OK is first pressed. Late async answers are dropped by comparing the host text or the
 * _shown counter.
 */
using SylaZa.Domain.Settings;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Ui.Components.Connections;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace SylaZa.Ui.Components.Settings;

// Adds, or changes, the client certificate a host signs in with.
public sealed class ClientCertificateDialog : ComponentBase
{
    /// <summary>
    /// A new Guid per instance keeps element ids unique when two dialogs are open, e.g.
    /// IdOf("host") gives "client-certificate-" + 32 hex digits + "-host".
    /// </summary>
    private readonly string _named = $"client-certificate-{Guid.NewGuid():N}";

    private string _host = string.Empty;
    private ConnectionTls _tls = Fresh;
    /// <summary>
    /// Fields edited since the last OK. OkAsync clears it, so the refusals it found are filtered
    /// only against later edits.
    /// </summary>
    private readonly HashSet<TlsField> _changed = new();
    private IReadOnlyCollection<TlsRefusal> _refused = [];
    /// <summary>
    /// Refusals from the last OK check; ChangedAsync passes them with _changed to ShownTlsRefusals.
    /// </summary>
    private IReadOnlyList<TlsRefusal> _found = [];
    private string? _password;
    /// <summary>
    /// Generation counter bumped by ChangedAsync and OkAsync; an answer whose number no longer
    /// matches is thrown away.
    /// </summary>
    private int _shown;
    private TlsReadingRefusal? _readRefused;
    private bool _tried;
    private Said? _hostRefusal;
    /// <summary>
    /// True only while the reading check runs; it blocks re-entry into OkAsync and disables the OK
    /// button.
    /// </summary>
    private bool _checking;
    private ClientCertificateRow? _given;
    private bool _started;
    private TextField? _hostField;
    private TlsFields? _fields;

    // The certificate being changed, or null for one being added.
    [Parameter]
    public ClientCertificateRow? Row { get; set; }

    [Parameter]
    public EventCallback<ClientCertificateRow> OnSave { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    // The hosts that already have a certificate.
    [Parameter]
    public IReadOnlyCollection<string> Hosts { get; set; } = [];

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<ClientCertificateDialog> Text { get; set; } = null!;

    /// <summary>
    /// A property rather than a field, so each use builds a separate ConnectionTls that no instance
    /// shares.
    /// </summary>
    private static ConnectionTls Fresh =>
        new() { ClientIdentity = ClientIdentity.Pkcs12(null, false) };

    /// <summary>
    /// Until OK has been pressed, a refusal is kept but not shown, so the host is not marked wrong
    /// while it is still being typed.
    /// </summary>
    private Said? HostRefusal => _tried ? _hostRefusal : null;

    private string? HostError => HostRefusal?.In(Text);

    protected override void OnParametersSet()
    {
        // A parent re-rendering changes nothing of ours once it is open.
        if (_started && ReferenceEquals(Row, _given))
        {
            return;
        }

        // Everything typed is reset when a different Row object arrives, including the password,
        // so it cannot carry over to another certificate.
        _started = true;
        _given = Row;
        _host = Row?.Certificate.Host ?? string.Empty;
        // Only the kept identity is copied into a new ConnectionTls, so edits never change the Row
        // the parent holds.
        _tls = Row is { } kept
            ? new() { ClientIdentity = kept.Certificate.Identity }
            : Fresh;
        _password = null;
        _refused = [];
        _readRefused = null;
        _tried = false;
    }

    private string IdOf(string field) => $"{_named}-{field}";

    private Task TypeHostAsync(string host)
    {
        _host = host;
        // Before the first OK, typing only stores the text; after it, each change checks the host
        // again.
        return _tried ? CheckTheHostAsync() : Task.CompletedTask;
    }

    // Compares the host it checked, so a late answer, one for text since changed,
    // cannot refuse the host that replaced it.
    private async Task CheckTheHostAsync()
    {
        var check = _host;
        var refusal = await Dispatcher.QueryAsync(
            new CheckCertificateHost(check, Hosts, Row?.Certificate.Host));

        if (check == _host)
        {
            _hostRefusal = refusal;
        }
    }

    private void TypeTls(ConnectionTls tls) => _tls = tls;

    /// <summary>
    /// An empty box counts as no password, so OkAsync falls back to Row.Password: typing "" then OK
    /// with Row.Password "p" sends "p".
    /// </summary>
    private void TypePassword(string? password) =>
        _password = string.IsNullOrEmpty(password) ? null : password;

    // Reading is checked once OK is pressed, which decrypts. A check superseded by a later
    // edit does not replace the refusals shown.
    private async Task ChangedAsync(TlsField field)
    {
        // An edit makes the earlier decryption result stale, so it is cleared at once.
        _readRefused = null;
        _changed.Add(field);
        var shown = ++_shown;
        // A copy is sent so that edits made while the query runs do not change the set it reads.
        var refused = await Dispatcher.QueryAsync(
            new ShownTlsRefusals(_found, new HashSet<TlsField>(_changed)));

        if (shown == _shown)
        {
            _refused = refused;
        }
    }

    private async Task OkAsync()
    {
        // Same condition as the button's Disabled flag; it also covers the dialog's own submit,
        // which calls this method directly.
        if (_checking || _tls.ClientIdentity.Kind == ClientIdentityKind.None)
        {
            return;
        }

        _tried = true;
        _readRefused = null;
        // A typed password wins and the row's password is the fallback; the last argument tells
        // the check whether any password, typed or kept, is available.
        var password = _password ?? Row?.Password;
        var keptUnder = Row?.KeptUnder;
        var checking = await Dispatcher.QueryAsync(new CheckClientCertificateFields(
            _host,
            Hosts,
            Row?.Certificate.Host,
            _tls,
            password is not null || keptUnder is not null));

        // Shown and found refusals start equal. _changed is cleared, and the _shown bump discards
        // any ChangedAsync answer still in flight.
        _hostRefusal = checking.HostRefusal;
        _found = checking.Refused;
        _refused = checking.Refused;
        _changed.Clear();
        _shown++;

        // A host error takes priority: focus goes to the host field and the TLS refusals just
        // stored wait for it.
        if (HostError is not null)
        {
            await FocusAsync(() => _hostField?.FocusAsync() ?? ValueTask.CompletedTask);
            return;
        }

        // No TLS result or any refusal stops the save; focus moves only when a first refused field
        // is named.
        if (checking.Tls is not { } tls || checking.FirstRefused is not null)
        {
            if (checking.FirstRefused is { } first)
            {
                await FocusAsync(() => _fields?.FocusAsync(first) ?? ValueTask.CompletedTask);
            }

            return;
        }

        _checking = true;

        // The finally resets _checking even if the query throws, so the OK button is enabled
        // again.
        try
        {
            var refusal = await Dispatcher.QueryAsync(
                new Application.Settings.CheckClientCertificate(
                    tls.ClientIdentity,
                    password,
                    keptUnder));
            _readRefused = refusal;
        }
        finally
        {
            _checking = false;
        }

        // A failed reading check names the field to focus, and nothing is saved.
        if (_readRefused is { } read)
        {
            await FocusAsync(() => _fields?.FocusAsync(read.Field) ?? ValueTask.CompletedTask);
            return;
        }

        HostClientCertificate.TryParseHost(_host, out var host);

        // The password is sent only for an identity that needs one; KeptUnder passes through from
        // Row unchanged.
        await OnSave.InvokeAsync(new ClientCertificateRow
        {
            Certificate = new HostClientCertificate
            {
                Host = host,
                Identity = tls.ClientIdentity,
            },
            Password = tls.NeedsPassword ? password : null,
            KeptUnder = keptUnder,
        });
    }

    // Renders the refusal first, so the field being focused already shows it.
    private async Task FocusAsync(Func<ValueTask> focus)
    {
        StateHasChanged();
        await Task.Yield();
        await focus();
    }

    /// <summary>
    /// The sequence numbers are fixed constants, and Blazor's diffing relies on them staying tied
    /// to each source position, so new calls need new unused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Text["ClientCertificateDialog_Title"].Value);
        builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create(this, OkAsync));
        builder.AddComponentParameter(3, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<FieldGroup>(5);
            content.AddAttribute(6, "ChildContent", (RenderFragment)(group =>
            {
                group.OpenComponent<LabelledInput>(7);
                group.AddComponentParameter(8, "Label", Text["ClientCertificateDialog_Host"].Value);
                group.AddComponentParameter(9, "For", IdOf("host"));
                group.AddAttribute(10, "ChildContent", (RenderFragment)(input =>
                {
                    input.OpenComponent<TextField>(11);
                    input.AddComponentParameter(12, "data-field", "host");
                    // Exposes the refusal key while one is shown; null leaves the attribute off.
                    input.AddComponentParameter(13, "data-refusal", HostRefusal?.Key);
                    input.AddComponentParameter(14, "Id", IdOf("host"));
                    input.AddComponentParameter(15, "Label", Text["ClientCertificateDialog_HostField"].Value);
                    input.AddComponentParameter(16, "Value", _host);
                    input.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeHostAsync));
                    input.AddComponentParameter(18, "Placeholder", Text["ClientCertificateDialog_HostPlaceholder"].Value);
                    input.AddComponentParameter(19, "Hint", Text["ClientCertificateDialog_HostHint"].Value);
                    input.AddComponentParameter(20, "Monospace", true);
                    input.AddComponentParameter(21, "Spellcheck", false);
                    input.AddComponentParameter(22, "Autofocus", true);
                    input.AddComponentParameter(23, "Error", HostError);
                    // The captured reference lets OkAsync focus this field after a host refusal.
                    input.AddComponentReferenceCapture(24, captured => _hostField = (TextField)captured);
                    input.CloseComponent();
                }));
                group.CloseComponent();
                group.AddMarkupContent(25, "\r\n            ");
                group.OpenComponent<TlsFields>(26);
                group.AddComponentParameter(27, "Id", IdOf("tls"));
                group.AddComponentParameter(28, "Tls", _tls);
                group.AddComponentParameter(29, "TlsChanged", EventCallback.Factory.Create<ConnectionTls>(this, TypeTls));
                group.AddComponentParameter(30, "Password", _password);
                group.AddComponentParameter(31, "PasswordChanged", EventCallback.Factory.Create<string>(this, TypePassword));
                group.AddComponentParameter(32, "Authorities", false);
                group.AddComponentParameter(33, "Refused", _refused);
                group.AddComponentParameter(34, "ReadRefused", _readRefused);
                group.AddComponentParameter(35, "FieldChanged", EventCallback.Factory.Create<TlsField>(this, ChangedAsync));
                group.AddComponentReferenceCapture(36, captured => _fields = (TlsFields)captured);
                group.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(37, "Buttons", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<Button>(38);
            buttons.AddComponentParameter(39, "data-action", "cancel");
            buttons.AddComponentParameter(40, "Label", Text["ClientCertificateDialog_Cancel"].Value);
            buttons.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create(this, OnCancel));
            buttons.CloseComponent();
            buttons.AddMarkupContent(42, "\r\n        ");
            buttons.OpenComponent<Button>(43);
            buttons.AddComponentParameter(44, "data-action", "ok");
            buttons.AddComponentParameter(45, "Label", Text["ClientCertificateDialog_Ok"].Value);
            buttons.AddComponentParameter(46, "Variant", ButtonVariant.Primary);
            // Recomputed on each render, so the button re-enables once _checking drops or an
            // identity kind is chosen.
            buttons.AddComponentParameter(47, "Disabled", _checking || _tls.ClientIdentity.Kind == ClientIdentityKind.None);
            buttons.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create(this, OkAsync));
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
