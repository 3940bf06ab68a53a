using System.Buffers;
using System.Buffers.Text;
using System.Runtime.InteropServices;
using System.Text;

namespace SylaZa.Infrastructure.Transfer;

using System.Linq;
using System.Text.Json;

/// <summary>
/// A HAR entry's text body as bytes: at most the count asked for, with the length of the whole.
/// </summary>
internal static partial class HarBody
{
    /// <summary>What <see cref="NextOfBase64"/> answers for a malformed escape.</summary>
    private const int Invalid = -2;

    /// <summary>What <see cref="NextOfBase64"/> answers at the end of the input.</summary>
    private const int End = -1;

    /// <summary>The bytes of the content's text, at most <paramref name="most"/> of them, and the length of the whole; decoded from base64 when the encoding says so.</summary>
    public static (byte[] Body, long Full) Of(JsonElement content, int most)
    {
        if (PostmanJson.Property(content, "text") is not { ValueKind: JsonValueKind.String } text)
        {
            return ([], 0);
        }

        // The element's raw span without its quotes; escapes are still in it.
        var raw = JsonMarshal.GetRawUtf8Value(text);
        // The raw value still holds its surrounding quotes; an empty string leaves nothing between
        // them and gives an empty body.
        raw = raw[1..^1];
        if (raw.IsEmpty)
        {
            return ([], 0);
        }

        return string.Equals(PostmanJson.Text(content, "encoding"), "base64", StringComparison.OrdinalIgnoreCase) ? FromBase64(raw, most) : FromText(raw, most);
    }

    /// <summary>
    /// Decodes base64 text, whitespace and escapes allowed; anything malformed gives an empty body.
    /// </summary>
    /// <param name="raw">The string's raw UTF-8, escapes included.</param>
    private static (byte[] Body, long Full) FromBase64(ReadOnlySpan<byte> raw, int most)
    {
        // Every four characters are three bytes, less the padding.
        long full = 0;
        int padded = 0;
        int at = 0;
        int character;
        // The first pass only counts and checks, so the array is sized before any byte is decoded.
        while ((character = NextOfBase64(raw, ref at)) >= 0)
        {
            if (character is '=')
            {
                padded++;
            }
            else if (padded > 0 || !IsBase64(character))
            {
                return ([], 0);
            }
            full++;
        }
        // Ending on a bad escape, a length that is not a multiple of four, or more than two pads
        // is rejected; "QUI=" is 4 characters, 1 pad, 4/4*3-1 = 2 bytes.
        if (character is Invalid || full % 4 != 0 || padded > 2)
        {
            return ([], 0);
        }

        long whole = (full / 4 * 3) - padded;
        // The cap applies only to the copy; Full still reports the whole decoded length.
        var body = new byte[(int)Math.Min(whole, most)];

        // 4096 characters are 1024 quanta, which decode to at most 3072 bytes, exactly the size of
        // the second buffer.
        Span<byte> quanta = stackalloc byte[4096];
        Span<byte> decoded = stackalloc byte[3072];
        int count = 0;
        int decodedCount = 0;
        at = 0;
        // Reading stops once the cap is filled, so a large body is not decoded past what is kept.
        while (decodedCount < body.Length && (character = NextOfBase64(raw, ref at)) >= 0)
        {
            quanta[count++] = (byte)character;
            if (count is 4096)
            {
                // Every full chunk is a multiple of four, so splitting the input this way never
                // cuts a quantum in half.
                decodedCount += Decode(quanta[..count], decoded, body, decodedCount);
                count = 0;
            }
        }
        if (decodedCount < body.Length && count > 0)
        {
            Decode(quanta[..count], decoded, body, decodedCount);
        }
        return (body, whole);
    }

    private static int Decode(ReadOnlySpan<byte> quanta, Span<byte> decoded, byte[] body, int at)
    {
        System.Buffers.Text.Base64.DecodeFromUtf8(quanta, decoded, out _, out int wrote, isFinalBlock: true);
        int taken = Math.Min(wrote, body.Length - at);
        decoded[..taken].CopyTo(body.AsSpan(at));
        return taken;
    }

    private static int NextOfBase64(ReadOnlySpan<byte> raw, ref int at)
    {
        while (at < raw.Length)
        {
            int character = raw[at++];
            if (character is '\\')
            {
                if (at >= raw.Length)
                {
                    return Invalid;
                }
                // Escaped n, r and t become a space so the whitespace skip below drops them like
                // literal whitespace.
                character = (char)raw[at++] switch
                {
                    '/' => '/',
                    'n' or 'r' or 't' => ' ',
                    'u' when at + 4 <= raw.Length && Utf8Parser.TryParse(raw.Slice(at, 4), out ushort value, out int sixteen, 'x') && sixteen == 4 => value,
                    _ => Invalid,
                };
                if (character is Invalid)
                {
                    return Invalid;
                }
                if (raw[at - 1] == 'u')
                {
                    at += 4;
                }
            }

            if (character is not (' ' or '\n' or '\r' or '\t'))
            {
                return character;
            }
        }
        return End;
    }

    private static bool IsBase64(int character) => character is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or (>= '0' and <= '9') or '+' or '/';

    /// <summary>Writes the next character of the text, unescaped, into <paramref name="unit"/> as UTF-8 and returns its byte count, or 0 at the end.</summary>
    private static int NextOfText(ReadOnlySpan<byte> raw, ref int at, Span<byte> unit)
    {
        if (at >= raw.Length)
        {
            return 0;
        }

        int current = raw[at++];
        // A lone backslash at the very end is kept as a plain byte.
        if (current is not '\\' || at >= raw.Length)
        {
            unit[0] = (byte)current;
            return 1;
        }

        switch ((char)raw[at++])
        {
            case 'u':
                int value = Hex(raw, ref at);
                var rune = Rune.ReplacementChar;
                if (char.IsHighSurrogate((char)value) && at + 6 <= raw.Length && raw[at] == '\\' && raw[at + 1] == 'u')
                {
                    int mark = at;
                    at += 2;
                    int low = Hex(raw, ref at);
                    if (char.IsLowSurrogate((char)low))
                    {
                        rune = new Rune((char)value, (char)low);
                    }
                    else
                    {
                        at = mark;
                    }
                }
                else if (!char.IsSurrogate((char)value))
                {
                    rune = new Rune(value);
                }
                return rune.EncodeToUtf8(unit);

            case 'b':
                unit[0] = 8;
                return 1;
            case 'f':
                unit[0] = 12;
                return 1;
            case 'n':
                unit[0] = 10;
                return 1;
            case 'r':
                unit[0] = 13;
                return 1;
            case 't':
                unit[0] = 9;
                return 1;
            default:
                unit[0] = raw[at - 1];
                return 1;
        }
    }

    private static int Hex(ReadOnlySpan<byte> raw, ref int at)
    {
        // Fewer than four hex digits at the end of the text are read as far as they go; if they do
        // not parse, the result is the replacement character.
        var digits = raw.Slice(at, Math.Min(4, raw.Length - at));
        at += digits.Length;
        if (!Utf8Parser.TryParse(digits, out ushort value, out int read, 'x'))
        {
            return Rune.ReplacementChar.Value;
        }
        return value;
    }
}
