/*
 * Shows a collection's stored cookies in a dialog as a domain tree beside a cookie table, editing
 * a private copy of the list until OK. Every selection, expansion or edit sends a LayOutCookies
 * query through the dispatcher via SpacedAsk. The layout that comes back replaces _layout,
 * _selected and _expanded and triggers a re-render, so the screen always paints from the last
 * layout and not from the raw list. Toolbar writes first await any pending layout so the row
 * indices they read from _layout match _cookies. OK passes a copy of the list to Save; a Changed
 * answer raises OnSaved, and any other answer is kept so the banner can name the refused cookie.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SylaZa.Contracts.Cookies;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Jalronor.Sdk.Ui.Components.Trees;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Cookies;

/// <summary>
/// The Cookies card's pop-up — a Settings-sized dialog laying a collection's
/// stored cookies out as a domains tree and a Name · Value · Path · Expires ·
/// Secure · HttpOnly table (<see cref="LayOutCookies"/>). Every name and value shows.
///
/// The tree picks the domain, its toolbar — Add · Edit · Remove · Clear All — writes
/// its cookies, with the cookie editor (<see cref="CookieEditDialog"/>) opening above
/// the dialog for one being added or edited. Nothing in the card writes;
/// OK is the one save, handing the cookies back in — <see cref="Save"/> — and the
/// dialog closes (<see cref="OnSaved"/>) only when the store took them; a refused
/// cookie keeps it open with a Warning banner naming it. Cancel abandons every edit.
/// </summary>
public sealed class CookiesDialog : ComponentBase, IDisposable
{
    /// <summary>The collection's cookies as the card's dialog manages them — on/off and its list.</summary>
    [Parameter, EditorRequired] public required CollectionCookies Cookies { get; set; }

    /// <summary>The one save — hands the whole choice back, answering whether the store took it.</summary>
    [Parameter, EditorRequired] public required Func<CollectionCookies, Task<CookiesChangeAnswer>> Save { get; set; }

    /// <summary>Fires once the store has the cookies — the card puts the dialog away.</summary>
    [Parameter] public EventCallback OnSaved { get; set; }

    /// <summary>Fires when the dialog is abandoned — the card puts it away.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    [Inject] private HelpTopics Topics { get; set; } = null!;
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    /// <summary>
    /// Used only as SpacedAsk's clock.
    /// </summary>
    [Inject] private TimeProvider Clock { get; set; } = null!;
    /// <summary>
    /// Every visible string, including column headers and banner text, comes from this localizer.
    /// </summary>
    [Inject] private IStringLocalizer<CookiesDialog> Text { get; set; } = null!;

    /// <summary>
    /// Working copy of the on/off switch, changed by the checkbox and sent only on OK.
    /// </summary>
    private bool _enabled;

    /// <summary>
    /// Tree key of the selected domain or cookie, built with LayOutCookiesHandler.DomainKey or
    /// CookieKey; each layout result overwrites it.
    /// </summary>
    private string? _selected;
    /// <summary>
    /// Null until the tree reports an expansion, and set back to null whenever the card passes a
    /// new cookies instance.
    /// </summary>
    private IReadOnlySet<string>? _expanded;
    /// <summary>
    /// Null until OnInitialized, so LayOutAsync and LaidOutAsync do nothing before then.
    /// </summary>
    private SpacedAsk<CookiesLayout>? _laying;

    /// <summary>
    /// The callback takes the selection and expansion from the returned layout, so whatever the
    /// handler settles on replaces what the click set.
    /// </summary>
    protected override void OnInitialized() => _laying = new SpacedAsk<CookiesLayout>(
        Clock, TimeSpan.Zero, InvokeAsync,
        async layout => { _layout = layout; _selected = layout.Selected; _expanded = layout.Expanded; StateHasChanged(); });

    // A new cookies instance from the card resets the dialog's list and its laying;
    // the same instance on a re-render changes nothing.
    protected override Task OnParametersSetAsync()
    {
        // Compares by reference: a new instance with equal contents still resets every unsaved
        // edit.
        if (ReferenceEquals(Cookies, _given))
            return Task.CompletedTask;
        _given = Cookies;
        _enabled = Cookies.Enabled;
        // Copies the list, so edits stay out of the card's instance until OK hands a fresh copy to
        // Save.
        _cookies = [.. Cookies.Cookies];
        // Expansion and selection are cleared so the first layout of the new list starts from
        // nothing.
        _expanded = null;
        _selected = null;
        // Passes changed: true because _cookies was just replaced and differs from anything laid
        // out.
        return LayOutAsync(changed: true);
    }

    public void Dispose() => _laying?.Dispose();

    // LayOutAsync rides SpacedAsk, handing it a LayOutCookies ask built from the
    // inputs as they stand — a selection click or a toolbar write. changed says the
    // list differs from what is laid out, so the ask carries a copy of it.
    private Task LayOutAsync(bool changed = false, string? alsoOpen = null)
    {
        // Before OnInitialized there is no SpacedAsk, so no layout is asked for.
        if (_laying is not { } laying)
            return Task.CompletedTask;
        // With changed, the ask snapshots _cookies so later edits cannot alter it in flight;
        // otherwise it reuses the list already laid out. Before hands the handler the current
        // layout, and AlsoOpen names a domain key to open.
        var asked = new LayOutCookies(changed ? [.. _cookies] : _layout.Cookies, _selected, _expanded)
        {
            AlsoOpen = alsoOpen,
            Before = _layout,
        };
        // SpacedAsk supplies the cancellation token that the dispatcher query runs under.
        return laying.NowAsync(cancellationToken => Dispatcher.QueryAsync(asked, cancellationToken));
    }

    // Waits out the laying the click paints from.
    private Task LaidOutAsync() => _laying?.FlushAsync() ?? Task.CompletedTask;

    // ── Selecting the domain ────────────────────────────────────────────────

    private Task ExpandAsync(IReadOnlySet<string> expanded)
    {
        // The tree's new expanded set only takes effect through the next layout.
        _expanded = expanded;
        return LayOutAsync();
    }

    /// <summary>A cookie's Expires, in local time — or "Session" when it carries none.</summary>
    private string ExpiryOf(CookieEntry cookie) => cookie.Expires is { } at
        ? at.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture)
        : Text["CookiesDialog_Session"];

    /// <summary>
    /// The key may name a domain or a single cookie; the layout decides which row and table that
    /// means.
    /// </summary>
    private Task SelectAsync(string key)
    {
        _selected = key;
        return LayOutAsync();
    }

    private Task SelectRowAsync(CookieRow? row)
    {
        // A clicked row selects that cookie's key. Clearing the row selection falls back to the
        // shown domain's key, or to null when no domain is shown.
        _selected = row is { } selected ? LayOutCookiesHandler.CookieKey(selected.At)
            : _layout.ShownDomain is { } shown ? LayOutCookiesHandler.DomainKey(shown) : null;
        return LayOutAsync();
    }

    private async Task ActivateAsync(string key)
    {
        _selected = key;
        // Awaited so that SelectedAt reflects the activated key and not the previous layout.
        await LayOutAsync();
        // The editor opens only when the new layout has a selected cookie row, so activating a
        // domain just selects it.
        if (SelectedAt is { } at)
            Edit(at);
    }

    // The toolbar's writes wait out any pending laying first, so they apply against
    // the list the screen shows. KeepAsync writes the edited cookie back at its index
    // — or appends a new one — and selects it through the re-laying.

    private int? SelectedAt => _layout.SelectedRow?.At;
    /// <summary>
    /// Drives the table's highlight and enables or disables Edit and Remove.
    /// </summary>
    private CookieRow? SelectedRow => _layout.SelectedRow;

    // The table's caption names the domain the dialog shows.
    private string TableLabel => _layout.ShownDomain ?? Text["CookiesDialog_Cookies"];

    private async Task AddAsync()
    {
        // Waits so ShownDomain is the one the screen shows before it prefills the new cookie's
        // domain.
        await LaidOutAsync();
        // A null index marks an add. The domain defaults to the shown one, or to empty when none
        // is shown.
        _editing = new Editing(null, new CookieEntry { Name = string.Empty, Domain = _layout.ShownDomain ?? string.Empty });
    }

    /// <summary>
    /// The index points into _cookies, and KeepAsync later writes the edited cookie back at that
    /// index.
    /// </summary>
    private void Edit(int at) => _editing = new Editing(at, _cookies[at]);

    private async Task EditTheSelectedAsync()
    {
        await LaidOutAsync();
        if (SelectedAt is { } at)
            Edit(at);
    }

    private Task KeepAsync(CookieEntry cookie)
    {
        // Example: with 3 cookies, an edit at 1 overwrites index 1, while an add appends at index
        // 3 and selects CookieKey(3).
        if (_editing?.At is { } at)
        {
            _cookies[at] = cookie;
        }
        else
        {
            _cookies.Add(cookie);
            at = _cookies.Count - 1;
        }

        _selected = LayOutCookiesHandler.CookieKey(at);
        _editing = null;
        // alsoOpen makes the layout open the saved cookie's domain, even when the edit moved the
        // cookie to a different domain.
        return LayOutAsync(changed: true, alsoOpen: LayOutCookiesHandler.DomainKey(cookie.Domain));
    }

    private async Task RemoveTheSelectedAsync()
    {
        await LaidOutAsync();
        if (SelectedAt is not { } at)
            return;
        // The domain is read before removal, because RemoveAt shifts every later cookie down one
        // index.
        var domain = _cookies[at].Domain;
        _cookies.RemoveAt(at);
        // The selection falls back to the removed cookie's domain.
        _selected = LayOutCookiesHandler.DomainKey(domain);
        await LayOutAsync(changed: true);
    }

    /// <summary>
    /// Reads nothing from _layout, so it has no pending layout to wait for.
    /// </summary>
    private Task ClearAllAsync()
    {
        _cookies.Clear();
        _selected = null;
        return LayOutAsync(changed: true);
    }

    // ── Save ────────────────────────────────────────────────────────────────

    private async Task OkAsync()
    {
        // Ignores OK while a save is in flight or the cookie editor is open; the Dialog's submit
        // also routes here.
        if (_saving || _editing is not null)
            return;

        _saving = true;
        try
        {
            // Passes a copy, so edits made after the answer arrives cannot change what the store
            // received.
            var answer = await Save(new CollectionCookies { Enabled = _enabled, Cookies = [.. _cookies] });
            if (answer.Changed)
            {
                // Taking the cookies clears any earlier refusal before the card puts the dialog
                // away.
                _refused = null;
                await OnSaved.InvokeAsync();
            }
            else
            {
                // The dialog stays open, and this answer feeds Warning and WarningKey until the
                // next save.
                _refused = answer;
            }
        }
        finally
        {
            // Runs in finally so a throwing Save still re-enables OK.
            _saving = false;
        }
    }

    // ── Laying the dialog out ───────────────────────────────────────────────

    private List<CookieEntry> _cookies = [];
    /// <summary>
    /// Starts empty, so the tree shows its placeholder until the first layout arrives.
    /// </summary>
    private CookiesLayout _layout = CookiesLayout.Empty;
    private Editing? _editing;
    private CookiesChangeAnswer? _refused;
    private bool _saving;
    /// <summary>
    /// The parameter instance last adopted, compared by reference in OnParametersSetAsync.
    /// </summary>
    private CollectionCookies? _given;

    /// <summary>
    /// At is the cookie's index in _cookies, or null while adding.
    /// </summary>
    private sealed record Editing(int? At, CookieEntry Cookie);

    /// <summary>
    /// Value is the one column with no width.
    /// </summary>
    private IReadOnlyList<DataColumn> Columns =>
    [
        new() { Label = Text["CookiesDialog_Name"], Width = "20%" },
        new() { Label = Text["CookiesDialog_Value"] },
        new() { Label = Text["CookiesDialog_Path"], Width = "14%" },
        new() { Label = Text["CookiesDialog_Expires"], Width = "22%" },
        new() { Label = Text["CookiesDialog_Secure"], Width = "4.5rem" },
        new() { Label = Text["CookiesDialog_HttpOnly"], Width = "5rem" },
    ];

    /// <summary>
    /// The banner's text — shown while an OK's answer names a cookie the store refused,
    /// until the dialog saves again; it names the refused cookie.
    /// </summary>
    private string? Warning => WarningKey is { } key &&
        _refused?.RefusedAt is { } at
        ? Text[key, NameAt(at)].Value
        : null;

    /// <summary>
    /// Needs both a refusal and a refused index. The default refusal value picks the name message,
    /// and any other value picks the domain message.
    /// </summary>
    private string? WarningKey => _refused is { Refusal: { } why, RefusedAt: not null }
        ? why != default ? "CookiesDialog_Refused_Domain" : "CookiesDialog_Refused_Name"
        : null;

    /// <summary>
    /// Guards indices past the end, so a refused index left over after Clear All gives an empty
    /// name rather than throwing.
    /// </summary>
    private string NameAt(int at) => at < _cookies.Count ? _cookies[at].Name : string.Empty;

    // ── Markup ──────────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Text["CookiesDialog_Title"].Value);
        // The Help button opens the cookies help topic.
        builder.AddComponentParameter(2, "OnHelp", EventCallback.Factory.Create(this, Topics.HelpFor("renromex.cookies")));
        builder.AddComponentParameter(3, "Width", "var(--space-dialog-settings-width)");
        builder.AddComponentParameter(4, "Sectioned", true);
        // Submitting the form and clicking OK both go through OkAsync and its guards.
        builder.AddComponentParameter(5, "OnSubmit", EventCallback.Factory.Create(this, OkAsync));
        builder.AddComponentParameter(6, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildBody);
        builder.AddAttribute(8, "Buttons", (RenderFragment)BuildButtons);
        builder.CloseComponent();

        // The editor is rendered after the Dialog so it sits above it, and only while an edit is
        // open.
        if (_editing is { } editing)
        {
            builder.OpenComponent<CookieEditDialog>(9);
            builder.AddComponentParameter(10, "Cookie", editing.Cookie);
            // A missing index tells the editor it is adding a new cookie.
            builder.AddComponentParameter(11, "Adding", !editing.At.HasValue);
            builder.AddComponentParameter(12, "OnSave", EventCallback.Factory.Create<CookieEntry>(this, KeepAsync));
            // Cancelling the editor drops the edit and leaves the list and layout untouched.
            builder.AddComponentParameter(13, "OnCancel", EventCallback.Factory.Create(this, () => { _editing = null; }));
            builder.CloseComponent();
        }
    }

    private void BuildBody(RenderTreeBuilder body)
    {
        body.OpenElement(0, "div");
        body.AddAttribute(1, "class", "cookies");

        body.OpenElement(2, "div");
        body.AddAttribute(3, "class", "cookies-enabled");
        body.OpenComponent<Checkbox>(4);
        body.AddComponentParameter(5, "data-field", "enabled");
        body.AddComponentParameter(6, "Label", Text["CookiesDialog_Enabled"].Value);
        body.AddComponentParameter(7, "Checked", _enabled);
        body.AddComponentParameter(8, "CheckedChanged", EventCallback.Factory.Create<bool>(this, enabled => { _enabled = enabled; }));
        body.CloseComponent();
        body.CloseElement();

        body.OpenElement(9, "div");
        body.AddAttribute(10, "class", "cookies-body");

        body.OpenElement(11, "div");
        body.AddAttribute(12, "class", "cookies-side");
        // Tests the laid-out list, not _cookies, so the placeholder follows what the last layout
        // showed.
        if (_layout.Cookies.Count == 0)
        {
            body.OpenElement(13, "div");
            body.AddAttribute(14, "class", "cookies-side-empty");
            body.AddAttribute(15, "data-state", "empty");
            body.OpenElement(16, "span");
            body.AddAttribute(17, "class", "cookies-empty-text");
            body.AddContent(18, Text["CookiesDialog_NoDomains"].Value);
            body.CloseElement();
            body.CloseElement();
        }
        else
        {
            body.OpenComponent<Tree>(19);
            body.AddComponentParameter(20, "Rows", _layout.Rows);
            body.AddComponentParameter(21, "Label", Text["CookiesDialog_Domains"].Value);
            body.AddComponentParameter(22, "Selected", _selected);
            body.AddComponentParameter(23, "SelectedChanged", EventCallback.Factory.Create<string>(this, SelectAsync));
            body.AddComponentParameter(24, "ExpandedChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, ExpandAsync));
            // A single click only selects a row; a separate activation goes to ActivateAsync,
            // which opens the editor.
            body.AddComponentParameter(25, "ActivatesOnClick", false);
            body.AddComponentParameter(26, "OnActivate", EventCallback.Factory.Create<string>(this, ActivateAsync));
            body.CloseComponent();
        }
        body.CloseElement();

        body.OpenElement(27, "div");
        body.AddAttribute(28, "class", "cookies-main");
        // The banner appears only while a refusal with an index is held.
        if (Warning is { } warning)
        {
            body.OpenElement(29, "div");
            body.AddAttribute(30, "class", "cookies-banner");
            body.OpenComponent<Banner>(31);
            // The message key is exposed alongside the localized text.
            body.AddComponentParameter(32, "data-message", WarningKey);
            body.AddComponentParameter(33, "Kind", BannerKind.Warning);
            body.AddComponentParameter(34, "Text", warning);
            body.CloseComponent();
            body.CloseElement();
        }

        body.OpenElement(35, "div");
        body.AddAttribute(36, "class", "cookies-table");
        body.OpenComponent<DataTable<CookieRow>>(37);
        body.AddComponentParameter(38, "Columns", Columns);
        body.AddComponentParameter(39, "Rows", _layout.Table);
        body.AddComponentParameter(40, "Label", TableLabel);
        body.AddComponentParameter(41, "Selected", SelectedRow);
        body.AddComponentParameter(42, "SelectedChanged", EventCallback.Factory.Create<CookieRow>(this, SelectRowAsync));
        // Opening a row edits it straight away, using its index without waiting for a layout.
        body.AddComponentParameter(43, "OnOpen", EventCallback.Factory.Create<CookieRow>(this, row => { Edit(row.At); }));
        body.AddComponentParameter(44, "Empty", Text["CookiesDialog_Empty"].Value);
        body.AddAttribute(45, "Toolbar", (RenderFragment)BuildToolbar);
        // Each table row is drawn by BuildRow from its CookieRow.
        body.AddAttribute(46, "Row", (RenderFragment<CookieRow>)(row => cells => BuildRow(cells, row)));
        body.CloseComponent();
        body.CloseElement();

        body.CloseElement();
        body.CloseElement();
        body.CloseElement();
    }

    private void BuildToolbar(RenderTreeBuilder toolbar)
    {
        toolbar.OpenComponent<ToolbarButton>(0);
        toolbar.AddComponentParameter(1, "data-action", "add");
        toolbar.AddComponentParameter(2, "Icon", "general/add");
        toolbar.AddComponentParameter(3, "Label", Text["CookiesDialog_Add"].Value);
        toolbar.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, AddAsync));
        toolbar.CloseComponent();

        toolbar.OpenComponent<ToolbarButton>(5);
        toolbar.AddComponentParameter(6, "data-action", "edit");
        toolbar.AddComponentParameter(7, "Icon", "general/edit");
        toolbar.AddComponentParameter(8, "Label", Text["CookiesDialog_Edit"].Value);
        // Edit and Remove need a selected cookie row; a selected domain alone leaves them
        // disabled.
        toolbar.AddComponentParameter(9, "Disabled", SelectedRow is null);
        toolbar.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create(this, EditTheSelectedAsync));
        toolbar.CloseComponent();

        toolbar.OpenComponent<ToolbarButton>(11);
        toolbar.AddComponentParameter(12, "data-action", "remove");
        toolbar.AddComponentParameter(13, "Icon", "general/remove");
        toolbar.AddComponentParameter(14, "Label", Text["CookiesDialog_Remove"].Value);
        toolbar.AddComponentParameter(15, "Disabled", SelectedRow is null);
        toolbar.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, RemoveTheSelectedAsync));
        toolbar.CloseComponent();

        toolbar.OpenComponent<ToolbarButton>(17);
        toolbar.AddComponentParameter(18, "data-action", "clear-all");
        toolbar.AddComponentParameter(19, "Label", Text["CookiesDialog_ClearAll"].Value);
        toolbar.AddComponentParameter(20, "ShowsLabel", true);
        // Clear All is disabled when the laid-out list is empty.
        toolbar.AddComponentParameter(21, "Disabled", _layout.Cookies.Count == 0);
        toolbar.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, ClearAllAsync));
        toolbar.CloseComponent();
    }

    private void BuildRow(RenderTreeBuilder cells, CookieRow row)
    {
        var cookie = row.Cookie;
        // The Secure and HttpOnly columns show this localized yes when the flag is set and stay
        // blank when it is not.
        var yes = Text["CookiesDialog_Yes"].Value;

        cells.OpenComponent<TableCell>(0);
        cells.AddComponentParameter(1, "Title", cookie.Name);
        cells.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, cookie.Name)));
        cells.CloseComponent();

        cells.OpenComponent<TableCell>(3);
        cells.AddComponentParameter(4, "Title", cookie.Value);
        cells.AddAttribute(5, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, cookie.Value)));
        cells.CloseComponent();

        cells.OpenComponent<TableCell>(6);
        cells.AddComponentParameter(7, "Title", cookie.Path);
        cells.AddAttribute(8, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, cookie.Path)));
        cells.CloseComponent();

        // Expires has no tooltip, and ExpiryOf shows local time or the session text.
        cells.OpenComponent<TableCell>(9);
        cells.AddAttribute(10, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, ExpiryOf(cookie))));
        cells.CloseComponent();

        cells.OpenComponent<TableCell>(11);
        cells.AddAttribute(12, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, cookie.Secure ? yes : string.Empty)));
        cells.CloseComponent();

        cells.OpenComponent<TableCell>(13);
        cells.AddAttribute(14, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, cookie.HttpOnly ? yes : string.Empty)));
        cells.CloseComponent();
    }

    private void BuildButtons(RenderTreeBuilder buttons)
    {
        buttons.OpenComponent<Button>(0);
        buttons.AddComponentParameter(1, "Label", Text["CookiesDialog_Cancel"].Value);
        // Cancel saves nothing, and the card is left to discard the dialog.
        buttons.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, OnCancel));
        buttons.CloseComponent();

        buttons.OpenComponent<Button>(3);
        buttons.AddComponentParameter(4, "Label", Text["CookiesDialog_Ok"].Value);
        buttons.AddComponentParameter(5, "Variant", ButtonVariant.Primary);
        // OK is disabled while a save is in flight, matching the guard in OkAsync.
        buttons.AddComponentParameter(6, "Disabled", _saving);
        buttons.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create(this, OkAsync));
        buttons.CloseComponent();
    }
}
