using System.Globalization;
using System.Text;
using System.Text.Json;
using SylaZa.Contracts.Requests;

namespace SylaZa.Application.Schemas;

// The code that faces the pad's presenter: offsets — which is what the validator
// reports — in, positions — which is what the pad speaks — out, and a map from each
// field of the document back to the span of text it was read from.
internal sealed class JsonText
{
    /// <summary>
    /// Offset at which each line begins; the first line always starts at 0, and each entry after it
    /// is the character just past a '\n'.
    /// </summary>
    private readonly List<int> _lineStarts;

    public JsonText(string text)
    {
        Text = text;
        _lineStarts = new List<int> { 0 };
        for (var index = 0; index < text.Length; index++)
        {
            if (text[index] == '\n')
                _lineStarts.Add(index + 1);
        }
    }

    public string Text { get; }

    public JsonPosition PositionOf(int offset)
    {
        // BinarySearch gives the complement of the next larger start when the offset is not itself
        // a line start, so ~line - 1 is the line that holds it. For starts [0, 6] and offset 8,
        // that is line 1, so the result is line 2, column 3.
        var line = _lineStarts.BinarySearch(offset);
        line = line >= 0 ? line : ~line - 1;
        return new JsonPosition { Line = line + 1, Column = offset - _lineStarts[line] + 1 };
    }

    public int OffsetOf(JsonPosition position)
    {
        // Lines past either end are clamped onto the first or last line rather than thrown on.
        var line = Math.Clamp(position.Line, 1, _lineStarts.Count) - 1;
        // The end of a line that is not the last is the offset of its '\n', so a column past the
        // end lands on the newline and never on the next line.
        var end = line + 1 < _lineStarts.Count ? _lineStarts[line + 1] - 1 : Text.Length;
        return Math.Clamp(_lineStarts[line] + position.Column - 1, _lineStarts[line], end);
    }

    // Pointer → (start, end) in characters, for the pointers asked for. One pass over
    // the document: a reader for the span of every value, and a stack for the name of
    // the member each object and array sits under. Keys are read unescaped, so a member
    // spelled with an escape is found by the pointer of the name it spells.
    public IReadOnlyDictionary<string, (int Start, int End)> SpansOf(IReadOnlySet<string> pointers)
    {
        var spans = new Dictionary<string, (int, int)>(StringComparer.Ordinal);
        // The reader works in UTF-8 bytes, but spans are returned in characters, so byte positions
        // are converted back to characters with CharactersTo.
        var bytes = Encoding.UTF8.GetBytes(Text);
        var reader = new Utf8JsonReader(bytes, new JsonReaderOptions { CommentHandling = JsonCommentHandling.Disallow });
        var open = new Stack<(string Pointer, bool Array, int Members, int Start)>();
        string? name = null;
        (int At, int Characters) counted = default;

        // Counts only the bytes since the last call, so positions must be asked for in increasing
        // order. They are, because token starts and ends grow through the single pass.
        int CharactersTo(long position)
        {
            var to = (int)position;
            counted = (to, counted.Characters + Encoding.UTF8.GetCharCount(bytes, counted.At, to - counted.At));
            return counted.Characters;
        }

        string Entered()
        {
            if (open.Count == 0)
                return string.Empty;
            var parent = open.Pop();
            // An array element is named by its index and an object member by its escaped key.
            // Bumping Members after each child is what gives the next array element its index.
            var member = parent.Array ? parent.Members.ToString(CultureInfo.InvariantCulture) : Escaped(name ?? string.Empty);
            open.Push(parent with { Members = parent.Members + 1 });
            return parent.Pointer + "/" + member;
        }

        try
        {
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.PropertyName:
                        // The name is held until the next value consumes it through Entered;
                        // values in an array never read it.
                        name = reader.GetString();
                        break;
                    case JsonTokenType.StartObject:
                    case JsonTokenType.StartArray:
                        // The pointer is taken before the push, so a container's own pointer names
                        // it within its parent. The root gets the empty pointer.
                        var path = Entered();
                        open.Push((path, reader.TokenType == JsonTokenType.StartArray, 0,
                            CharactersTo(reader.TokenStartIndex)));
                        break;
                    case JsonTokenType.EndObject:
                    case JsonTokenType.EndArray:
                        var closed = open.Pop();
                        if (pointers.Contains(closed.Pointer))
                            spans[closed.Pointer] = (closed.Start, CharactersTo(reader.BytesConsumed));
                        break;
                    default:
                        var at = Entered();
                        if (pointers.Contains(at))
                            spans[at] = (CharactersTo(reader.TokenStartIndex), CharactersTo(reader.BytesConsumed));
                        break;
                }
            }
        }
        catch (JsonException)
        {
            // Text that does not parse yields no spans at all rather than a partial map.
            return new Dictionary<string, (int, int)>(StringComparer.Ordinal);
        }
        return spans;
    }

    /// <summary>
    /// '~' must be escaped before '/': the other order would turn the "~1" made for '/' into "~01".
    /// </summary>
    public static string Escaped(string name) => name.Replace("~", "~0", StringComparison.Ordinal).Replace("/", "~1", StringComparison.Ordinal);
}
