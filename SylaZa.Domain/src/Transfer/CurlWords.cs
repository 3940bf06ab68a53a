using System.Text;
using System.Text.RegularExpressions;

namespace SylaZa.Domain.Transfer;

/// <summary>
/// Splits text into the words of a command line, by the shell it is written for.
/// </summary>
internal static partial class CurlWords
{
    /// <summary>
    /// Windows cmd when <c>^"</c> or a <c>^</c> line break marks it; POSIX otherwise.
    /// </summary>
    public static IReadOnlyList<string>? Split(string text) =>
        IsOfCmd(text) ? SplitAsCmd(text) : SplitAsPosix(text);

    /// <summary>
    /// A caret before a quote or at a line end marks cmd; text with neither is read as POSIX.
    /// </summary>
    private static bool IsOfCmd(string text) =>
        text.Contains("^\"", StringComparison.Ordinal) || CmdBreak().IsMatch(text);

    /// <summary>POSIX quoting: single quotes literal, double quotes with escapes, backslash up.</summary>
    private static List<string>? SplitAsPosix(string text)
    {
        var words = new List<string>();
        StringBuilder? word = null;
        var at = 0;
        while (at < text.Length)
        {
            var character = text[at];
            if (char.IsWhiteSpace(character))
            {
                Close(words, ref word);
                at++;
                continue;
            }

            if (character == '\\')
            {
                at = Escaped(text, at, ref word);
                continue;
            }

            if (character == '\'')
            {
                // Single quotes allow no escapes, so the word runs to the next quote; with no
                // closing quote the whole text is unreadable.
                var closing = text.IndexOf('\'', at + 1);
                if (closing < 0)
                {
                    return null;
                }

                (word ??= new()).Append(text, at + 1, closing - (at + 1));
                at = closing + 1;
                continue;
            }

            // A lone $ is an ordinary character; only $' starts ANSI-C quoting, and AnsiC begins
            // past both.
            if (character == '$' && at + 1 < text.Length && text[at + 1] == '\'')
            {
                // ANSI-C quoting: $'\n', $'\033', $'\u2192' -- how browsers write line
                // breaks, tabs, escapes and non-ASCII in a single quoted word
                word ??= new();
                at = AnsiC(text, at + 2, word);
                if (at < 0)
                {
                    return null;
                }

                continue;
            }

            if (character == '"')
            {
                // The word is made before reading so that "" still yields an empty word.
                word ??= new();
                at = DoubleQuoted(text, at + 1, word);
                if (at < 0)
                {
                    return null;
                }

                continue;
            }

            (word ??= new()).Append(character);
            at++;
        }

        Close(words, ref word);
        return words;
    }

    /// <summary>The character after the backslash, a line continuation data throws away.</summary>
    private static int Escaped(string text, int at, ref StringBuilder? word)
    {
        // A backslash at the very end is kept as itself.
        if (at + 1 >= text.Length)
        {
            (word ??= new()).Append('\\');
            return at + 1;
        }

        var next = text[at + 1];
        // Backslash-newline, LF or CRLF, is a line continuation: both vanish and the word goes on.
        if (next == '\n')
        {
            return at + 2;
        }

        if (next == '\r' && at + 2 < text.Length && text[at + 2] == '\n')
        {
            return at + 3;
        }

        (word ??= new()).Append(next);
        return at + 2;
    }

    /// <summary>Between double quotes a backslash reads literally unless the next char is one of it.</summary>
    private static int DoubleQuoted(string text, int at, StringBuilder word)
    {
        while (at < text.Length)
        {
            var character = text[at];
            if (character == '"')
            {
                return at + 1;
            }

            var escaped = character == '\\' && at + 1 < text.Length;
            if (escaped)
            {
                var next = text[at + 1];
                // Only these five are escaped; "a\b" keeps its backslash.
                escaped = next is '\n' or '"' or '$' or '\\' or '`';
            }

            if (escaped)
            {
                ////! result of a continuation line is nothing
                if (text[at + 1] != '\n')
                {
                    word.Append(text[at + 1]);
                }

                at += 2;
                continue;
            }

            word.Append(character);
            at++;
        }

        return -1;
    }

    /// <summary>
    /// Between <c>$'</c> and the closing quote, backslashes are escapes and not literal:
    /// <c>\'</c> is a quote, not the end, and <c>\033</c>, <c>\x41</c>, <c>\u2192</c> are
    /// characters. Written by browsers' copy-as-curl.
    /// </summary>
    private static int AnsiC(string text, int at, StringBuilder word)
    {
        // Consecutive \x bytes are gathered and decoded together, so a multi-byte UTF-8 character
        // written byte by byte comes out as one character.
        var bytes = new List<byte>();
        void Flush()
        {
            if (bytes.Count > 0)
            {
                word.Append(Encoding.UTF8.GetString([.. bytes]));
                bytes.Clear();
            }
        }

        while (at < text.Length)
        {
            var character = text[at];
            if (character == '\'')
            {
                Flush();
                return at + 1;
            }

            if (character != '\\' || at + 1 >= text.Length)
            {
                ////! a backslash at the very end reads itself
                Flush();
                word.Append(character);
                at++;
                continue;
            }

            var next = text[at + 1];
            at += 2;
            if (next == 'x')
            {
                // \x takes up to two hex digits; \x with none falls through and is kept as \x.
                var hex = Hex(text, at, 2);
                if (hex > 0)
                {
                    bytes.Add(byte.Parse(text.AsSpan(at, hex), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
                    at += hex;
                    continue;
                }
            }

            // \nnn takes one to three octal digits and, like \x, gives a byte.
            if (next is >= '0' and <= '7')
            {
                var octal = next - '0';
                for (var n = 0; n < 2 && at < text.Length && text[at] is >= '0' and <= '7'; n++, at++)
                {
                    octal = (octal * 8) + (text[at] - '0');
                }

                bytes.Add((byte)(octal & 0xFF));
                continue;
            }

            // The bytes are flushed before any other escape so that gathered bytes stay ahead of
            // what follows.
            Flush();
            if (next is 'u' or 'U')
            {
                var digits = Hex(text, at, next == 'u' ? 4 : 8);
                if (digits > 0)
                {
                    var code = int.Parse(text.AsSpan(at, digits), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    // A single UTF-16 unit, surrogates included, is appended as is so that a pair
                    // written as two escapes joins; a value past the Unicode range is kept literally.
                    if ((uint)code <= 0xFFFF || Rune.IsValid(code))
                    {
                        word.Append((uint)code <= 0xFFFF ? ((char)code).ToString() : char.ConvertFromUtf32(code));
                        at += digits;
                        continue;
                    }
                }
            }

            ////! bash leaves an unknown escape as the backslash and the char together
            word.Append(next switch
            {
                'n' => "\n",
                'r' => "\r",
                't' => "\t",
                'a' => "\a",
                'b' => "\b",
                'f' => "\f",
                'v' => "\v",
                'E' or 'e' => "\x1b",
                '"' or '\'' or '?' or '\\' => next.ToString(),
                _ => $"\\{next}",
            });
        }

        return -1;
    }

    private static int Hex(string text, int at, int most)
    {
        var count = 0;
        while (count < most && at + count < text.Length && char.IsAsciiHexDigit(text[at + count]))
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// Windows quoting: <c>^</c> escapes the next character. A <c>^</c> that ends a line joins
    /// it to the next one; an empty line right after it is a literal line break. Double quotes
    /// group a word, and a backslash escapes a quote or a backslash.
    /// </summary>
    private static List<string>? SplitAsCmd(string text)
    {
        // The first pass drops caret escapes. parts and literal grow together, one flag per kept
        // character, and the flag marks line breaks that must not split a word.
        var parts = new StringBuilder(text.Length);
        var literal = new List<bool>(text.Length);
        for (var p = 0; p < text.Length; p++)
        {
            var character = text[p];
            if (character != '^' || p + 1 >= text.Length)
            {
                parts.Append(character);
                literal.Add(false);
                continue;
            }

            var next = text[p + 1];
            if (next is '\n' or '\r')
            {
                // This skips the caret's line break, counting CRLF as one break.
                p += next == '\r' && p + 2 < text.Length && text[p + 2] == '\n' ? 2 : 1;
                // An empty line right after the join is kept as one literal \n.
                if (p + 1 < text.Length && text[p + 1] is '\n' or '\r')
                {
                    p += text[p + 1] == '\r' && p + 2 < text.Length && text[p + 2] == '\n' ? 2 : 1;
                    parts.Append('\n');
                    literal.Add(true);
                }

                continue;
            }

            // Any other ^x becomes x, so ^" is a plain quote for the second pass.
            parts.Append(next);
            literal.Add(false);
            p++;
        }

        text = parts.ToString();

        var words = new List<string>();
        StringBuilder? word = null;
        var quoted = false;
        for (var at = 0; at < text.Length; at++)
        {
            var character = text[at];
            // Only \" and \\ collapse; other backslashes, as in Windows paths, stay.
            if (character == '\\' && at + 1 < text.Length && text[at + 1] is '"' or '\\')
            {
                ////! the host runtime's rule, not cmd.exe's
                (word ??= new()).Append(text[at + 1]);
                at++;
                continue;
            }

            if (character == '"')
            {
                ////! an empty quoted string is still a word
                word ??= new();
                quoted = !quoted;
                continue;
            }

            // Whitespace splits only outside quotes, and never at a kept line break.
            if (char.IsWhiteSpace(character) && !quoted && !literal[at])
            {
                Close(words, ref word);
                continue;
            }

            (word ??= new()).Append(character);
        }

        // An unclosed quote makes the text unreadable.
        if (quoted)
        {
            return null;
        }

        Close(words, ref word);
        return words;
    }

    private static void Close(List<string> words, ref StringBuilder? word)
    {
        // Only a started word is added, so runs of whitespace give no empty words.
        if (word is not null)
        {
            words.Add(word.ToString());
            word = null;
        }
    }

    [GeneratedRegex(@"\^\r?\n")]
    private static partial Regex CmdBreak();
}
