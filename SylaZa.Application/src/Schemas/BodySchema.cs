using System.Text.Json;
using System.Threading;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;

namespace SylaZa.Application.Schemas;

/// <summary>
/// One JSON body text as a running send checks it against schemas: the text’s parsed root, or the position of
/// its malformed JSON, and — once asked — the validator’s held schema built over the same text, so every
/// assertion of the step shares one parse and one build.
/// </summary>
internal sealed class BodySchema
{
    private readonly Lazy<IHeldSchema> _held;

    /// <summary>Builds the text’s parsed answer, or the position of its malformed JSON.</summary>
    public BodySchema(string text, IJsonSchemaValidator validator)
    {
        Text = text;
        // Break and Root are computed once here, so each assertion of the step reads them without
        // parsing the text again.
        Break = RequestBodies.JsonError(text);
        // Whitespace-only text is not parsed, so Root is null for it even though Break is null
        // too.
        Root = Break is null && !string.IsNullOrWhiteSpace(text) ? Read(text) : null;
        // ExecutionAndPublication builds the held schema at most once even when several steps ask
        // for it at the same time.
        _held = new Lazy<IHeldSchema>(() => validator.Hold(text), LazyThreadSafetyMode.ExecutionAndPublication);
    }

    /// <summary>The text this answer was built from.</summary>
    public string Text { get; }

    /// <summary>The place of the first malformed JSON, or null when the text parses (or is empty).</summary>
    public JsonPosition? Break { get; }

    /// <summary>The text cloned clear of the parse’s memory, or null when the text does not parse.</summary>
    public JsonElement? Root { get; }

    /// <summary>The validator’s held schema built over the same text on first use, then shared.</summary>
    public IHeldSchema Held => _held.Value;

    private static JsonElement? Read(string text)
    {
        try
        {
            using var document = JsonDocument.Parse(text);
            // The root is cloned because disposing the document would release the memory the
            // element reads from.
            return document.RootElement.Clone();
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

/// <summary>
/// The send’s memory of the bodies it has been asked about: the most recently asked texts, each parsed once and
/// kept with its held schema, so repeated steps share one build.
/// </summary>
internal sealed class BodySchemas(IJsonSchemaValidator validator)
{
    private readonly IJsonSchemaValidator _validator = validator ?? throw new ArgumentNullException(nameof(validator));
    private readonly Lock _gate = new();
    private readonly LinkedList<BodySchema> _kept = new();

    /// <summary>How many body answers one send keeps.</summary>
    public const int MostKept = 8;

    /// <summary>The answer for the step’s text, reused when the same text was asked recently.</summary>
    public BodySchema Of(string text)
    {
        using (_gate.EnterScope())
        {
            for (var node = _kept.First; node is not null; node = node.Next)
            {
                // The step asks for the same few bodies read after read, so a match moves to the front.
                if (ReferenceEquals(node.Value.Text, text)
                    || string.Equals(node.Value.Text, text, StringComparison.Ordinal))
                {
                    _kept.Remove(node);
                    _kept.AddFirst(node);
                    return node.Value;
                }
            }
        }

        // Parsed outside the gate: a large request body must not hold up another step.
        var answer = new BodySchema(text, _validator);

        using (_gate.EnterScope())
        {
            _kept.AddFirst(answer);

            // Evicting from the back drops the least recently asked body once more than eight are
            // kept.
            while (_kept.Count > MostKept)
            {
                _kept.RemoveLast();
            }
        }

        return answer;
    }
}
