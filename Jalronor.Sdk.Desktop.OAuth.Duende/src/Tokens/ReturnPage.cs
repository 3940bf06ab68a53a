/*
 * Builds the small localized HTML pages the browser shows after the redirect. Texts come from an
 * embedded resource set and are formatted with the product name. They are HTML-encoded into a
 * fixed dark page.
 */
namespace Jalronor.Sdk.Desktop.OAuth.Duende.Tokens;

using System.Globalization;
using System.Net;
using System.Resources;
using System.Text;

internal static class ReturnPage
{
    private static readonly ResourceManager Texts = new(
        "Jalronor.Sdk.Desktop.OAuth.Duende.Resources.Tokens." + nameof(ReturnPage),
        typeof(ReturnPage).Assembly);

    public static byte[] Done(string product, CultureInfo culture) =>
        Page(culture, product, Text("ReturnPage_Done", culture, product), default);

    /// <summary>
    /// The script turns "/cb#code=1&amp;state=2" into "/cb?code=1&amp;state=2". That lets the
    /// loopback server, which never sees fragments, read the parameters on the reload.
    /// </summary>
    public static byte[] Reading(string product, CultureInfo culture) =>
        Page(culture, product, Text("ReturnPage_Reading", culture, product),
            "if (location.hash.length > 1) { location.replace(location.pathname + '?' + location.hash.substring(1)); }");

    private static string Text(string key, CultureInfo culture, string product) =>
        string.Format(culture, Texts.GetString(key, culture) ?? key, product);

    private static byte[] Page(CultureInfo culture, string product, string said, string? script)
    {
        string title = WebUtility.HtmlEncode(Text("ReturnPage_Title", culture, product));
        // The invariant culture has an empty Name, so lang falls back to "en".
        string lang = WebUtility.HtmlEncode(culture.Name.Length > 0 ? culture.Name : "en");
        // Only the Reading page passes a script; Done passes none and gets no script element.
        string code = script == null ? string.Empty : "<script>" + script + "</script>";
        return Encoding.UTF8.GetBytes(
            $"<!doctype html>\n" +
            $"<html lang=\"{lang}\">\n" +
            $"<head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{title}</title>\n" +
            "<style>body{font:15px system-ui,sans-serif;display:grid;place-items:center;height:100vh;margin:0;color:#dfe1e5;background:#1e1f22}</style>\n" +
            "</head>\n" +
            $"<body><p>{WebUtility.HtmlEncode(said)}</p>{code}</body>\n" +
            "</html>");
    }
}
