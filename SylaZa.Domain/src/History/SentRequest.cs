using System;
using System.Collections.Generic;
using System.Text;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;

namespace SylaZa.Domain.History;

/// <summary>
/// One past send. <see cref="Answered"/> or <see cref="Failed"/> holds, never
/// both.
/// </summary>
public sealed record SentRequest
{
    /// <summary>The most response body bytes one entry keeps.</summary>
    public const int MaximumBodyBytes = 1_048_576;

    /// <summary>The request exactly as it went out.</summary>
    public required ApiRequest Request
    {
        get;
        init;
    }

    /// <summary>
    /// The environment that was active, or <c>null</c> when none was.
    /// </summary>
    public EnvironmentId? Environment
    {
        get;
        init;
    }

    /// <summary>The environment's <see cref="Environment"/> name when it was sent.</summary>
    /// <remarks>
    /// Nothing updates this when the environment is edited or the profile
    /// switched, so it is never a reason to find the environment by name.
    /// </remarks>
    public string EnvironmentName
    {
        get;
        init;
    }

    /// <summary>The response when one arrived, otherwise <c>null</c>.</summary>
    public KeptResponse? Response
    {
        get;
        init;
    }

    /// <summary>The refusal when the request could not be sent, otherwise <c>null</c>.</summary>
    public SendFailure? Failure
    {
        get;
        init;
    }

    /// <summary>The address the row is found by.</summary>
    /// <remarks>
    /// The response's address when a response arrived, otherwise the request's
    /// URL with its path values written in.
    /// </remarks>
    public string Address =>
        Response?.Address
            ?? PathSubstitution.Written(Request.Url, Request.PathValues);

    /// <summary>Everything the screen's find box is matched against.</summary>
    /// <remarks>
    /// The request's name, its URL as typed, and <see cref="Address"/>.
    /// </remarks>
    public string SearchText => $"{Request.Name}\n{Request.Url}\n{Address}";

    /// <summary>Records an answered request.</summary>
    /// <remarks>
    /// Every occurrence of a secret in the response body is replaced with
    /// <c>****</c>, and the body is cut to <see cref="MaximumBodyBytes"/>.
    /// </remarks>
    /// <param name="secrets">
    /// Read then and only then; a change to any after is not reflected.
    /// </param>
    public static SentRequest Answered(
        ApiRequest request,
        EnvironmentId? environment,
        string environmentName,
        KeptResponse response,
        IEnumerable<string> secrets)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(response);
        ArgumentNullException.ThrowIfNull(secrets);

        // Secrets are hidden before the body is cut, so a secret straddling the cut is still
        // masked instead of leaving its first bytes in the kept body.
        var kept = HiddenIn(response.Body, KeptResponse.Forms(secrets));
        // Measured after masking: each occurrence becomes four bytes, so a 1,048,580 byte body
        // whose one 10 byte secret is replaced shrinks to 1,048,574 and is kept whole.
        var truncated = kept.Length > MaximumBodyBytes;

        return new SentRequest
        {
            Request = request,
            Environment = environment,
            EnvironmentName = environmentName,
            Response = response with
            {
                Body = truncated ? kept[..MaximumBodyBytes] : kept,
                Truncated = response.Truncated || truncated,
            },
        };
    }

    /// <summary>Records a request that could not be sent.</summary>
    /// <param name="secrets">As <see cref="Answered"/>.</param>
    public static SentRequest Failed(
        ApiRequest request,
        EnvironmentId? environment,
        string environmentName,
        SendFailure failure,
        IEnumerable<string> secrets)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(failure);
        ArgumentNullException.ThrowIfNull(secrets);

        // The forms are computed once and reused for every text the failure hides.
        var forms = KeptResponse.Forms(secrets);

        return new SentRequest
        {
            Request = request,
            Environment = environment,
            EnvironmentName = environmentName,
            Failure = failure.Hiding(text => KeptResponse.Hidden(text, forms)),
        };
    }

    /// <summary>
    /// <paramref name="body"/> with every occurrence of one of
    /// <paramref name="forms"/> replaced by <c>****</c>.
    /// <para>
    /// Byte for byte and ASCII case insensitive.
    /// </para>
    /// </summary>
    private static ReadOnlyMemory<byte> HiddenIn(ReadOnlyMemory<byte> body, IReadOnlyList<string> forms)
    {
        var replacement = Encoding.UTF8.GetBytes("****");

        var bytes = body;

        // Forms are applied one after another on the already masked bytes, so a later form can
        // only match what the earlier replacements left.
        foreach (var form in forms)
        {
            var folded = Encoding.UTF8.GetBytes(form);

            // A body without this form is left as the same buffer rather than copied.
            if (IndexOf(bytes.Span, folded) < 0)
            {
                continue;
            }

            var rest = bytes.Span;
            var copy = new List<byte>(bytes.Length);
            int at;

            while ((at = IndexOf(rest, folded)) >= 0)
            {
                copy.AddRange(rest[..at]);
                copy.AddRange(replacement);
                // Scanning resumes after the match, so occurrences never overlap: a form aa in aaa
                // is replaced once, leaving one a.
                rest = rest[(at + folded.Length)..];
            }

            copy.AddRange(rest);
            bytes = copy.ToArray();
        }

        return bytes;
    }

    /// <summary>The first ordinal ASCII case insensitive occurrence of <paramref name="secret"/>.</summary>
    private static int IndexOf(ReadOnlySpan<byte> bytes, ReadOnlySpan<byte> secret)
    {
        // An empty secret would match at every start, and the loop in HiddenIn would then never
        // advance; with a secret longer than the body the loop does not run and -1 is returned.
        for (var start = 0; start + secret.Length <= bytes.Length; start++)
        {
            var matched = 0;

            // Both sides are folded, so the secret's own case does not matter, only the ASCII
            // letters in it.
            while (matched < secret.Length && Folded(bytes[start + matched]) == Folded(secret[matched]))
            {
                matched++;
            }

            if (matched == secret.Length)
            {
                return start;
            }
        }

        return -1;
    }

    /// <summary>The ASCII fold compared by <see cref="IndexOf"/>.</summary>
    /// <remarks>
    /// ASCII only because the occurrence it finds is measured in bytes and cut
    /// from the same buffer it was found in, and a case folding that spans
    /// more than a byte would make the offset and the length it is cut to
    /// disagree.
    /// </remarks>
    private static byte Folded(byte value) =>
        value is >= (byte)'A' and <= (byte)'Z'
            ? (byte)(value + 32)
            : value;
}
