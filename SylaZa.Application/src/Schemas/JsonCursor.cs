namespace SylaZa.Application.Schemas;

// Where a point of a body being written stands: the path of names and indices down to
// it, whether a key or a value goes there, where the word being written there starts,
// and which keys its object holds already. Read leniently, for text that is half
// written and so seldom JSON yet.
internal sealed class JsonCursor
{
    // Strings for member names, boxed ints for array indices; for a key, the path of the
    // object, and for a value, the path of the value itself.
    public required IReadOnlyList<object> Path { get; init; }

    public bool IsValue { get; init; }

    // The offset the suggestion replaces from: just past the opening quote inside a string,
    // the start of a bare word, or the point itself.
    public int Start { get; init; }

    // The keys the object already holds, before and after the point, less the one at it.
    public IReadOnlySet<string> Written { get; init; } = new HashSet<string>(StringComparer.Ordinal);

    public bool InString { get; init; }

    // Inside a string whose closing quote is already written on the same line.
    public bool Closed { get; init; }

    private enum Expect { Key, Colon, Value, Comma }

    private sealed class Level(object? segment, bool array)
    {
        public object? Segment { get; } = segment;
        public bool Array { get; } = array;
        public Expect Expect { get; set; } = array ? Expect.Value : Expect.Key;
        public string? Key { get; set; }
        public int Index { get; set; }
        public HashSet<string> Keys { get; } = new(StringComparer.Ordinal);
    }

    // Null where neither a key nor a value can go at the point, such as between a key and
    // its colon or after a finished value.
    public static JsonCursor? At(string body, int offset)
    {
        offset = Math.Clamp(offset, 0, body.Length);
        var root = new Level(null, true);
        var levels = new List<Level> { root };
        int? word = null;
        var inString = false;
        for (var at = 0; at < offset; at++)
        {
            var level = levels[^1];
            var c = body[at];
            if (char.IsWhiteSpace(c))
                continue;
            if (c == '"')
            {
                var end = StringEnd(body, at + 1, offset);
                if (end < 0)
                {
                    word = at + 1;
                    inString = true;
                    break;
                }
                if (level.Expect == Expect.Key)
                {
                    level.Key = Unescaped(body[(at + 1)..end]);
                    level.Keys.Add(level.Key);
                    level.Expect = Expect.Colon;
                }
                else if (level.Expect == Expect.Value)
                {
                    level.Expect = Expect.Comma;
                }
                at = end;
            }
            else if (c == ':' && level.Expect == Expect.Colon)
            {
                level.Expect = Expect.Value;
            }
            else if (c == ',' && level.Expect == Expect.Comma && level != root)
            {
                level.Index++;
                level.Expect = level.Array ? Expect.Value : Expect.Key;
            }
            else if (c is '{' or '[' && level.Expect == Expect.Value)
            {
                level.Expect = Expect.Comma;
                levels.Add(new Level(level.Array ? level.Index : level.Key, c == '['));
            }
            else if (c is '}' or ']' && level != root)
            {
                levels.RemoveAt(levels.Count - 1);
            }
            else if (c is not (':' or ',' or '{' or '}' or '[' or ']'))
            {
                // A bare word: a number, true, false or null, or a key not quoted yet.
                var start = at;
                while (at < offset && !char.IsWhiteSpace(body[at]) && body[at] is not (',' or ':' or '{' or '}' or '[' or ']' or '"'))
                    at++;
                if (at == offset)
                {
                    word = start;
                    break;
                }
                if (level.Expect == Expect.Value)
                    level.Expect = Expect.Comma;
                at--;
            }
        }

        var here = levels[^1];
        if (here.Expect is not (Expect.Key or Expect.Value))
            return null;
        var isValue = here.Expect == Expect.Value;
        // The outermost container is the document itself, so only the levels inside it add a name.
        List<object> path = [.. levels.Skip(2).Select(level => level.Segment!)];
        if (isValue && here != root)
            path.Add(here.Array ? here.Index : here.Key!);
        var written = new HashSet<string>(StringComparer.Ordinal);
        if (!isValue)
        {
            written.UnionWith(here.Keys);
            written.UnionWith(KeysAfter(body, inString ? Math.Max(StringEnd(body, offset, body.Length), offset) + 1 : offset));
        }
        return new JsonCursor
        {
            Path = path, IsValue = isValue, Start = word ?? offset, Written = written, InString = inString,
            Closed = inString && StringEnd(body, offset, body.Length) is var close and >= 0 && body.IndexOf('\n', offset, close - offset) < 0
        };
    }

    // The offset of the quote closing a string whose text starts at from, or -1 where the
    // string does not close before until.
    private static int StringEnd(string body, int from, int until)
    {
        for (var at = from; at < until; at++)
        {
            if (body[at] == '\\')
                at++;
            else if (body[at] == '"')
                return at;
        }
        return -1;
    }

    // The keys written later in the same object, up to where it closes.
    private static IEnumerable<string> KeysAfter(string body, int from)
    {
        var depth = 0;
        for (var at = from; at < body.Length && depth >= 0; at++)
        {
            switch (body[at])
            {
                case '{' or '[':
                    depth++;
                    break;
                case '}' or ']':
                    depth--;
                    break;
                case '"':
                    var end = StringEnd(body, at + 1, body.Length);
                    if (end < 0)
                        yield break;
                    var next = end + 1;
                    while (next < body.Length && char.IsWhiteSpace(body[next]))
                        next++;
                    if (depth == 0 && next < body.Length && body[next] == ':')
                        yield return Unescaped(body[(at + 1)..end]);
                    at = end;
                    break;
            }
        }
    }

    private static string Unescaped(string inside)
    {
        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<string>("\"" + inside + "\"") ?? inside;
        }
        catch (System.Text.Json.JsonException)
        {
            return inside;
        }
    }
}
