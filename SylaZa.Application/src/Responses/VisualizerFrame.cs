using System.Text.Json;

using SylaZa.Contracts.Scripts;

namespace SylaZa.Application.Responses;

/// <summary>The document a visualizer renders in: the template and its view object handed over, nothing else of the page.</summary>
internal static class VisualizerFrame
{
    /// <summary>Scripts may run; a form pointed at a server may not.</summary>
    internal const string Sandbox = "allow-scripts";

    /// <summary>Forms go nowhere, the document is <c>document.write</c>-able; nothing loads but inline content, data and HTTPS.</summary>
    internal const string Policy = "default-src 'none'; script-src 'unsafe-inline' 'unsafe-eval' https:; style-src 'unsafe-inline' https:; img-src data: https:; font-src data: https:; form-action 'none'; base-uri 'none'";

    /// <summary>The color of the error said in the panel, the pane's own.</summary>
    internal const string ErrorColor = "#DB3B4B";

    /// <summary>The template rendered the way Postman renders it, or the words saying why not.</summary>
    public static string Of(ScriptVisualization visualization, string errorWords)
    {
        // Both values are embedded in the script, so neither may be null; the error words are
        // shown before the error's own message.
        ArgumentNullException.ThrowIfNull(visualization);
        ArgumentNullException.ThrowIfNull(errorWords);

        // The template arrives by itself, escaped as a JavaScript string, whatever tags it carries. The object
        // arrives as the JSON it is: a JSON object is a JavaScript object literal.
        string script = $$"""
            (function () {
                var template = {{Quoted(visualization.Template)}};
                var data = {{Inert(visualization.Data)}};
                var said = {{Quoted(errorWords)}};
                window.pm = { getData: function (callback) { callback(null, data); } };
                var html;
                try {
                    html = Handlebars.compile(template)(data);
                } catch (error) {
                    var shown = document.createElement('pre');
                    shown.className = 'renromex-visualizer-error';
                    shown.style.color = '{{ErrorColor}}';
                    shown.style.whiteSpace = 'pre-wrap';
                    shown.style.font = '13px/1.5 ui-monospace, Menlo, Consolas, monospace';
                    shown.textContent = said + ' ' + (error && error.message ? error.message : String(error));
                    document.body.appendChild(shown);
                    return;
                }
                document.write(html);
            })();
            """;

        // The library inside its own element, ahead of the script that uses it.
        return
            "<!DOCTYPE html><html><head>"
            + "<meta charset=\"utf-8\">"
            + $"<meta http-equiv=\"Content-Security-Policy\" content=\"{Policy}\">"
            + $"<script>{Handlebars.Value}</script>"
            + "</head><body>"
            + $"<script>{script}</script>"
            + "</body></html>";
    }

    /// <summary>The text as a JavaScript string literal.</summary>
    private static string Quoted(string text) => JsonSerializer.Serialize(text);

    /// <summary>
    /// The library is read from the assembly once, on the first frame built, and reused by every
    /// frame after.
    /// </summary>
    private static readonly Lazy<string> Handlebars = new(() =>
    {
        using Stream library = typeof(VisualizerFrame).Assembly
                                   .GetManifestResourceStream("SylaZa.Application.Responses.handlebars.min.js")
                              ?? throw new InvalidOperationException("Handlebars is not in the assembly.");

        using StreamReader reader = new(library);
        return reader.ReadToEnd();
    });

    /// <summary>
    /// The request's own value as a script expression: checked first, so what is embedded is a JSON value and
    /// nothing else, and every <c>&lt;</c> escaped, so a value saying a tag renders to its characters rather
    /// than ending the script.
    /// </summary>
    private static string Inert(string json)
    {
        // Parsing only validates; the document is disposed at once and the original text is what
        // gets embedded.
        try
        {
            using JsonDocument _ = JsonDocument.Parse(json);
        }
        catch (JsonException)
        {
            // Data that is not valid JSON reaches the template as null rather than as script text
            // of its own.
            return "null";
        }

        // Replacing "<" with its JSON escape keeps the value the same once parsed, yet "</script>"
        // inside a string can no longer close the script element early.
        return json.Replace("<", "\\u003c", StringComparison.Ordinal);
    }
}
