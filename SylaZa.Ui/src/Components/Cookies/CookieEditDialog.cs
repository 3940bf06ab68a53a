using System.Globalization;
using SylaZa.Application.Cookies;
using SylaZa.Contracts.Cookies;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Cookies;

/// <summary><c>CookieEditDialog</c> — one entry's name, value, and attributes.</summary>
public sealed partial class CookieEditDialog : ComponentBase
{
    /// <summary>Prefix for this instance's field ids, fixed for its lifetime.</summary>
    private readonly string _named = $"cookie-edit-{Guid.NewGuid():N}";

    private string _name = string.Empty;
    private string _value = string.Empty;
    private string _domain = string.Empty;
    private string _path = "/";
    private string _expires = string.Empty;

    /// <summary>What <see cref="_expires"/> looked like as it opened, so an untouched expiry can be kept as it was.</summary>
    private string _expiresShown = string.Empty;

    private bool _secure;
    private bool _httpOnly;

    /// <summary><c>false</c> until Ok is pressed, so mistakes are not shouted at the user.</summary>
    private bool _tried;

    /// <summary>
    /// What the server made of the fields at the last check that still matched them. <c>null</c> until
    /// the first check returns.
    /// </summary>
    private CookieCheck? _check;

    private CookieEntry? _given;

    /// <summary>The entry to edit, or — when <see cref="Adding"/> — to add.</summary>
    [Parameter, EditorRequired]
    public required CookieEntry Cookie { get; set; }

    /// <summary><c>CookieEditDialog_AddTitle</c> when set, else <c>CookieEditDialog_EditTitle</c>.</summary>
    [Parameter]
    public bool Adding { get; set; }

    /// <summary>The finished entry, built from <see cref="Cookie"/> with the fields as entered.</summary>
    [Parameter]
    public EventCallback<CookieEntry> OnSave { get; set; }

    /// <summary><c>CookieEditDialog_Cancel</c>, and the dialog's own cancel.</summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private IStringLocalizer<CookieEditDialog> Text { get; set; } = default!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = default!;

    private string? NameError =>
        _tried && _check is { NameValid: false } ? Text["CookieEditDialog_NameInvalid"].Value : null;

    private string? DomainError =>
        _tried && _check is { DomainValid: false } ? Text["CookieEditDialog_DomainInvalid"].Value : null;

    private string? ExpiresError =>
        _tried && _check is { ExpiresValid: false } ? Text["CookieEditDialog_ExpiresInvalid"].Value : null;

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Re-seed only for a different entry: the dialog renders on every parent render, and a cookie
        // still open must keep what the user has typed into it.
        if (ReferenceEquals(Cookie, _given))
        {
            return;
        }

        // Kept by reference, so a new entry that is equal by value still re-seeds the fields.
        _given = Cookie;
        _name = Cookie.Name;
        _value = Cookie.Value;
        _domain = Cookie.Domain;
        _path = Cookie.Path;
        // Shown rounded to the culture's short "g" form, which drops seconds; that is why an
        // untouched expiry is kept from Cookie rather than read back from this text.
        _expires = Cookie.Expires is { } expires
            ? expires.ToLocalTime().ToString("g", CultureInfo.CurrentCulture)
            : string.Empty;
        // Taken after _expires is set, so the two start equal and only a typed change sets them
        // apart.
        _expiresShown = _expires;
        _secure = Cookie.Secure;
        _httpOnly = Cookie.HttpOnly;
    }

    /// <summary>A field's input id, unique to this dialog instance.</summary>
    private string IdOf(string field) => _named + "-" + field;

    /// <summary>
    /// Asks the server about the name, domain and expiry as they stand, and keeps the answer only if
    /// those fields have not changed while it was asked, so a late answer never overwrites a fresher one.
    /// </summary>
    private async Task CheckAsync()
    {
        // Only name, domain and expiry are sent; value, path and the flags are never checked by
        // the server.
        var asked = new CheckCookie(_name, _domain, _expires);

        var answer = await Dispatcher.QueryAsync(asked);

        // Compared as records by value: if any of the three fields changed during the await, this
        // answer is for stale input and is dropped, so the next check's answer is the one kept.
        if (asked == new CheckCookie(_name, _domain, _expires))
        {
            _check = answer;
        }
    }

    /// <summary>
    /// Applies a typed change, then asks the server again — but only once the user has pressed Ok
    /// (<see cref="_tried"/>), so errors are not shown to someone still typing.
    /// </summary>
    private Task TypedAsync(Action type)
    {
        type();

        // Before Ok, typing only updates the field; no server call is made.
        return _tried ? CheckAsync() : Task.CompletedTask;
    }

    /// <summary>
    /// Checks the fields once more and saves only when the server finds them valid; a path without a
    /// leading <c>/</c> is saved as <c>/</c>.
    /// </summary>
    private async Task OkAsync()
    {
        // Set before the check so the error properties show and later typing re-checks every time.
        _tried = true;
        await CheckAsync();

        // Both a null _check and one that is not Valid stop here; nothing is saved and the errors
        // appear, since _tried is now set.
        if (_check is not { Valid: true } judged)
        {
            return;
        }

        // A path that is empty or only spaces, or that lacks a leading slash, becomes "/".
        var path = _path.Trim();

        // The record is copied with `with`, so fields not listed here, and the given Cookie
        // itself, are left as they were.
        await OnSave.InvokeAsync(Cookie with
        {
            Name = _name.Trim(),
            Value = _value,
            Domain = _domain.Trim(),
            Path = path.StartsWith('/') ? path : "/",

            // The date as it opened is left alone: rewriting it from its rounded display would move an
            // expiry the user never touched.
            Expires = _expires == _expiresShown ? Cookie.Expires : judged.Expires,
            Secure = _secure,
            HttpOnly = _httpOnly,
        });
    }
}
