using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// Feeds the copy flyout: the `copy-as` sub-menu over three formats.
/// </summary>
public sealed class RequestCopyLines
{
    /// <summary>
    /// Public so callers can tell a click on the parent row apart from a format pick; Of returns
    /// null for it, since only the three child keys map to a format.
    /// </summary>
    public const string CopyAsKey = "copy-as";
    private const string CurlKey = "copy-as-curl";
    private const string CurlWithoutSecretsKey = "copy-as-curl-without-secrets";
    private const string AddressKey = "copy-as-address";

    /// <summary>
    /// Labels are looked up on each read of Label, Lines and MenuLine, so a culture change shows up
    /// without rebuilding this object.
    /// </summary>
    public RequestCopyLines(IStringLocalizer<RequestEditor> text)
    {
        ArgumentNullException.ThrowIfNull(text);
        Text = text;
    }

    private IStringLocalizer<RequestEditor> Text { get; }

    /// <summary>
    /// Shared by MenuLine so the parent row and any other caller show the same text.
    /// </summary>
    public string Label => Text["RequestEditor_CopyAs"];

    /// <summary>The flyout rows, ready for <see cref="MenuLine"/>'s Children.</summary>
    public IReadOnlyList<PopupCell> Lines =>
    [
        new PopupLine { Key = CurlKey, Label = Text["RequestEditor_CopyAs_Curl"] },
        new PopupLine { Key = CurlWithoutSecretsKey, Label = Text["RequestEditor_CopyAs_CurlWithoutSecrets"] },
        new PopupLine { Key = AddressKey, Label = Text["RequestEditor_CopyAs_Address"] },
    ];

    /// <summary>The button/menu line that opens the flyout, under a copy icon.</summary>
    public PopupLine MenuLine => new()
    {
        Key = CopyAsKey,
        Label = Label,
        Icon = "general/copy",
        Children = Lines,
    };

    /// <summary>The format behind a flyout key, or null when the key isn't one of ours.</summary>
    public static RequestCopy? Of(string key) => key switch
    {
        CurlKey => RequestCopy.Curl,
        CurlWithoutSecretsKey => RequestCopy.CurlWithoutSecrets,
        AddressKey => RequestCopy.Address,
        _ => null,
    };
}
