namespace SylaZa.Infrastructure.Transfer;

internal static partial class HarBody
{
    /// <summary>
    /// The UTF-8 bytes of the text, escapes undone; at most <paramref name="most"/> of them, with the
    /// length of the whole.
    /// </summary>
    /// <param name="raw">The string's raw UTF-8, escapes included.</param>
    private static (byte[] Body, long Full) FromText(ReadOnlySpan<byte> raw, int most)
    {
        Span<byte> unit = stackalloc byte[4];
        long full = 0;
        int at = 0;
        int count;
        // The first pass only counts, so the array is sized before any byte is copied.
        while ((count = NextOfText(raw, ref at, unit)) > 0)
        {
            full += count;
        }

        var body = new byte[(int)Math.Min(full, most)];
        int written = 0;
        at = 0;
        // Reading stops once the cap is filled; the cap counts bytes, so it may cut a character.
        while (written < body.Length && (count = NextOfText(raw, ref at, unit)) > 0)
        {
            int taken = Math.Min(count, body.Length - written);
            unit[..taken].CopyTo(body.AsSpan(written));
            written += taken;
        }

        return (body, full);
    }
}
