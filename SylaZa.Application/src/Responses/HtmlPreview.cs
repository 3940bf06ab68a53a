using System.Text.RegularExpressions;

namespace SylaZa.Application.Responses;

/// <summary>Makes a response's HTML safe to show as a preview, with no scripts and no network.</summary>
internal static partial class HtmlPreview
{
    /// <summary>What is put at the start of the document: a content security policy that allows no network, no DNS prefetch, and a base that points nowhere.</summary>
    internal const string Guard = "<meta http-equiv=\"Content-Security-Policy\" content=\"default-src 'none'; style-src 'unsafe-inline'; img-src data:; font-src data:; media-src data:; form-action 'none'\"><meta http-equiv=\"x-dns-prefetch-control\" content=\"off\"><base href=\"about:blank\" target=\"_blank\">";

    /// <summary>What is put in front of a navigating attribute, so that it no longer navigates.</summary>
    internal const string Inert = "data-inert-";

    /// <summary>Makes <paramref name="html"/> a document that is inert to the network.</summary>
    /// <param name="html">The document to be shown.</param>
    /// <returns>
    /// The document, with the guard after its document type (or at the top, when it has none), and with every
    /// navigating attribute renamed so that it does nothing.
    /// </returns>
    public static string Of(string html)
    {
        // White space may come before the document type.
        var prologue = html.Length - html.AsSpan().TrimStart().Length;
        // The doctype must stay first, or the document would be parsed in quirks mode; the guard
        // goes right after it.
        if (html.AsSpan(prologue).StartsWith("<!doctype", StringComparison.OrdinalIgnoreCase))
        {
            // A doctype with no closing bracket falls through to putting the guard at the very
            // top.
            var head = html.IndexOf('>', prologue);
            if (head >= 0)
            {
                // Only the text after the doctype is renamed, so the doctype itself is left as
                // written.
                return $"{html.AsSpan(0, head + 1)}{Guard}{Inerted(html[(head + 1)..])}";
            }
        }
        // The guard's own attributes are not passed through the renaming, or its http-equiv and
        // href would be made inert too.
        return Guard + Inerted(html);
    }

    /// <summary>Renames every navigating attribute so that it does nothing.</summary>
    /// <param name="html">The text to rename them in.</param>
    private static string Inerted(string html) => Navigating().Replace(html, match => $"{Inert}{match.Value}");

    /// <summary>Finds the name of a navigating attribute.</summary>
    [GeneratedRegex(@"(?<![\w-])(?:href|action|formaction|ping|srcdoc|http-equiv|attributename)(?=\s*=)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex Navigating();
}
