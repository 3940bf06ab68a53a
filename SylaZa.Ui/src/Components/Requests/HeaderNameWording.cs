/*
 * Explains why a header name is refused. It asks the request tables for a refusal, then words the
 * offending character and its position through localized resources, and returns null when the name
 * is accepted.
 */
using System.Globalization;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// Why a header name does not fit, translated for the screen. The core
/// decides what is legal; the voice telling the user belongs here.
/// </summary>
public sealed class HeaderNameWording(IStringLocalizer<RequestEditor> text)
{
    private IStringLocalizer<RequestEditor> Text { get; } = text ?? throw new ArgumentNullException(nameof(text));

    public string ErrorOf(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        HeaderNameRefusal refusal = RequestTables.RefusalOfHeaderName(name);
        if (refusal is null) return null;

        // Space and tab get localized names. Any other single control character is shown as its
        // code point in four hex digits, so a bell character becomes U+0007. Anything else is
        // shown as is, with no name. Tab matches before the control case.
        var (character, named) = refusal.Character switch
        {
            " " => (refusal.Character, Text["RequestEditor_Header_Space"].Value),
            "\t" => (refusal.Character, Text["RequestEditor_Header_Tab"].Value),
            { Length: 1 } single when char.IsControl(single[0]) =>
                (string.Create(CultureInfo.InvariantCulture, $"U+{(int)single[0]:X4}"), Text["RequestEditor_Header_Control"].Value),
            _ => (refusal.Character, (string)null)
        };

        // Unnamed characters use the plain position wording, and named ones include the name as
        // well.
        string where = named == null
            ? Text["RequestEditor_Header_At", refusal.Position].Value
            : Text["RequestEditor_Header_NamedAt", named, refusal.Position].Value;
        return Text["RequestEditor_Header_InvalidName", character, where].Value;
    }
}
