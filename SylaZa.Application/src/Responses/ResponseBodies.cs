namespace SylaZa.Application.Responses;

/// <summary>Holds the bodies of the most recently used responses, for their previews.</summary>
public sealed class ResponseBodies
{
    /// <summary>How many characters are read from a response's body at a time.</summary>
    public const int PageLength = 64 * 1024;

    /// <summary>The most of a response's body that is shown, in characters.</summary>
    public const int MostShown = 1_310_720;

    /// <summary>How many of the recent responses' bodies are kept, so that their requests are not sent again to show them.</summary>
    public const int MostKept = 16;

    /// <summary>Where a page of a text is cut, in characters.</summary>
    /// <param name="text">The text to page.</param>
    /// <param name="end">The end an ideal page ends at.</param>
    /// <remarks>A page does not end between the two halves of a surrogate pair.</remarks>
    public static int EndOfPage(string text, int end)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Example: with a high surrogate at index 9, an end of 10 becomes 9, so the pair is not
        // split across pages. At the text's end or at zero the end is kept as given.
        return end > 0 && end < text.Length && char.IsHighSurrogate(text[end - 1]) ? end - 1 : end;
    }

    private readonly Lock _gate = new();
    private readonly LinkedList<(Guid Id, string Text)> _kept = [];

    /// <summary>Keeps a response's body, so that it can be shown later.</summary>
    /// <param name="id">The response.</param>
    /// <param name="text">The body of it, as text.</param>
    public void Keep(Guid id, string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        lock (_gate)
        {
            // A body kept again under the same id replaces the old one and moves to the front, so
            // ids stay unique.
            for (var node = _kept.First; node is not null; node = node.Next)
            {
                if (node.Value.Id == id)
                {
                    _kept.Remove(node);
                    break;
                }
            }
            _kept.AddFirst((id, text));
            // The oldest bodies are dropped past 16, so at most 16 are held at once.
            while (_kept.Count > MostKept)
            {
                _kept.RemoveLast();
            }
        }
    }

    /// <summary>A page of a response's body, when it is still kept.</summary>
    /// <param name="id">The response.</param>
    /// <param name="from">Where the page begins, in characters.</param>
    /// <param name="toTheEnd">Whether to read to the end regardless of the size to show.</param>
    public ResponseBodyPage Read(Guid id, int from, bool toTheEnd)
    {
        lock (_gate)
        {
            for (var node = _kept.First; node is not null; node = node.Next)
            {
                if (node.Value.Id != id)
                {
                    continue;
                }
                // Most recently read first, so that it is forgotten last.
                _kept.Remove(node);
                _kept.AddFirst(node);
                var text = node.Value.Text;
                if (toTheEnd)
                {
                    // The rest of the body, past the most that is shown.
                    return from < 0 || from >= text.Length
                        ? new()
                        {
                            Kept = true,
                            Last = true,
                        }
                        : new()
                        {
                            Kept = true,
                            Text = from == 0 ? text : text[from..],
                            Last = true,
                        };
                }
                // Pages stop at the shown limit: a 2,000,000-character body ends its paged reading
                // at 1,310,720, with the rest reached only with toTheEnd.
                var end = EndOfPage(text, Math.Min(text.Length, MostShown));
                if (from < 0 || from >= end)
                {
                    return new()
                    {
                        Kept = true,
                        Last = true,
                    };
                }
                // Example: from 65,536 reads to 131,072, moved back by one when that would split a
                // surrogate pair, so the next page starts at the moved end.
                var to = EndOfPage(text, Math.Min(from + PageLength, end));
                return new()
                {
                    Kept = true,
                    Text = text[from..to],
                    Last = to >= end,
                };
            }
        }
        // An id that is not kept, or was dropped as the oldest, answers Kept false so the caller
        // knows to fetch the body again.
        return new()
        {
            Kept = false,
        };
    }
}
