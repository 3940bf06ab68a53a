using SylaZa.Domain.Assertions;
using SylaZa.Domain.Extraction;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Scripts;
using System.Text.Json;
using System.Text.Encodings.Web;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Domain.Sending;

/// <summary>
/// A response that has been received, concealed, then kept.
///
/// Concealed when it is built: an item revealed to a request can otherwise
/// be read straight off a kept response — the url, the body, a header an
/// application echoes.
///
/// It carries the response's fields — status, headers, body, assertion
/// results, extractions — with secrets concealed.
/// </summary>
public sealed record KeptResponse
{
    /// <summary>
    /// What a concealed secret reads as. Any number of secrets mask to the
    /// same fixed-length form, so the form's length says nothing about each
    /// secret's.
    /// </summary>
    public const string Mask = "****";

    public required Guid Id { get; init; }

    public required DateTimeOffset ReceivedAt { get; init; }

    /// <summary>
    /// Only the method's name is kept, as text.
    /// </summary>
    public required string Method { get; init; }

    /// <summary>
    /// The address is kept as rendered text after masking, not as a RequestAddress, so the masked
    /// text is all that remains.
    /// </summary>
    public required string Address { get; init; }

    public required int StatusCode { get; init; }

    public required string ReasonPhrase { get; init; }

    public required IReadOnlyList<HttpHeader> Headers { get; init; }

    public string? ContentType { get; init; }

    public required TimeSpan Duration { get; init; }

    public required long Size { get; init; }

    public bool Truncated { get; init; }

    public bool CertificateUnchecked { get; init; }

    /// <summary>
    /// This defaults to empty so that readers never meet a null list.
    /// </summary>
    public IReadOnlyList<AssertionResult> Assertions { get; init; } = Array.Empty<AssertionResult>();

    /// <summary>
    /// This defaults to empty so that a response kept without extractions still has a list to read.
    /// </summary>
    public IReadOnlyList<KeptExtraction> Extractions { get; init; } = Array.Empty<KeptExtraction>();

    public required ReadOnlyMemory<byte> Body { get; init; }

    public Visualization? Visualization { get; init; }

    /// <summary>
    /// Builds a response kept with no extractions.
    /// </summary>
    public static KeptResponse Of(
        Guid id,
        DateTimeOffset receivedAt,
        HttpMethod method,
        RequestAddress address,
        ReceivedResponse response,
        IReadOnlyList<AssertionResult> assertions,
        IEnumerable<string> secrets)
        => Of(id, receivedAt, method, address, response, assertions,
              Array.Empty<KeptExtraction>(), secrets);

    /// <summary>
    /// Conceals the response against the secrets a run revealed to it, and
    /// keeps what survives.
    ///
    /// Concealed in rendered form — the url as text, header values, the
    /// assertion results and the extractions. The extractions are concealed
    /// too: an extracted value is a response's content.
    /// </summary>
    public static KeptResponse Of(
        Guid id,
        DateTimeOffset receivedAt,
        HttpMethod method,
        RequestAddress address,
        ReceivedResponse response,
        IReadOnlyList<AssertionResult> assertions,
        IReadOnlyList<KeptExtraction> extractions,
        IEnumerable<string> secrets)
    {
        // Every argument is checked before any form is built, so a null argument fails before any
        // masking work is done.
        ArgumentNullException.ThrowIfNull(extractions);
        ArgumentNullException.ThrowIfNull(method);
        ArgumentNullException.ThrowIfNull(address);
        ArgumentNullException.ThrowIfNull(response);
        ArgumentNullException.ThrowIfNull(assertions);
        ArgumentNullException.ThrowIfNull(secrets);

        // Every written form, longest first.
        var hidden = Forms(secrets);

        // Id, ReceivedAt, Method and Address belong only to the kept record. ToReceived does not
        // carry them back.
        return new KeptResponse
        {
            Id = id,
            ReceivedAt = receivedAt,
            Method = method.Name,
            Address = Hidden(address.ToString(), hidden),
            StatusCode = response.StatusCode,
            ReasonPhrase = response.ReasonPhrase,
            Headers = [
                .. response.Headers.Select(header =>
                    header with { Value = Hidden(header.Value, hidden) })],
            ContentType = response.ContentType,
            Duration = response.Duration,
            Size = response.Size,
            Truncated = response.Truncated,
            CertificateUnchecked = response.CertificateUnchecked,
            Assertions = [
                .. assertions.Select(result => result with
                {
                    // The selector and the expectation may be written with
                    // a secret; the schema errors quote content back.
                    Assertion = result.Assertion with
                    {
                        Selector = Hidden(result.Assertion.Selector, hidden),
                        Expected = Hidden(result.Assertion.Expected, hidden)
                    },
                    Actual = result.Actual is null ? null : Hidden(result.Actual, hidden),
                    Message = result.Message is null ? null : Hidden(result.Message, hidden),
                    SchemaErrors = [
                        .. result.SchemaErrors.Select(error => error with
                        {
                            Path = Hidden(error.Path, hidden),
                            Subjects = [.. error.Subjects.Select(text => Hidden(text, hidden))],
                            Message = Hidden(error.Message, hidden)
                        })]
                })],
            Extractions = [
                .. extractions.Select(kept => kept with
                {
                    Extraction = kept.Extraction with
                    {
                        Selector = Hidden(kept.Extraction.Selector, hidden),
                        Expression = Hidden(kept.Extraction.Expression, hidden)
                    },
                    Value = kept.Value is null ? null : Hidden(kept.Value, hidden)
                })],
            Body = response.Body
        };
    }

    /// <summary>
    /// Every written form of every secret, longest first.
    ///
    /// A token the way a query string or a form body carries it is
    /// percent-encoded, because its alphabet (`+`, `/`, `=`) is not URL-safe,
    /// and a script may hand it back JSON-escaped.
    ///
    /// So a kept representation conceals both literal text and its escaped
    /// forms. Case-insensitively, since a service may uppercase the hex.
    /// </summary>
    internal static IReadOnlyList<string> Forms(IEnumerable<string> secrets)
    {
        var forms = new List<string>();

        // Empty secrets are dropped because string.Replace throws on an empty value to find. Each
        // secret yields three encodings, each of those three JSON forms, and each of those two
        // slash forms: up to 18 forms per secret. For "a/b", Uri.EscapeDataString gives "a%2Fb",
        // and the slash form gives "a\/b". Forms that differ only in case are collapsed, since
        // Hidden already matches ignoring case.
        forms.AddRange(secrets
            .Where(secret => !string.IsNullOrEmpty(secret))
            // Plain and encoded, then each of those JSON-escaped two ways:
            // with the default encoder and with the relaxed one.
            .SelectMany(secret => new[] { secret, Uri.EscapeDataString(secret), QueryString.Encoded(secret) })
            .SelectMany(form => new[]
            {
                form,
                JsonEncodedText.Encode(form).ToString(),
                JsonEncodedText.Encode(form, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString()
            })
            .SelectMany(form => new[] { form, form.Replace("/", "\\/", StringComparison.Ordinal) })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(secret => secret.Length));

        // An empty or all-empty input gives no forms, and Hidden then returns its text unchanged.
        return forms;
    }

    /// <summary>
    /// Forms are replaced in list order, so the longest goes first. Given the secrets "abc" and
    /// "abcdef", masking "abc" first would leave "****def", and the longer secret could no longer
    /// be found. Each replacement runs on the text the previous one left.
    /// </summary>
    internal static string Hidden(string text, IReadOnlyList<string> forms)
        => forms.Aggregate(text,
            (written, secret) => written.Replace(secret, Mask, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The response as it was kept, with its secrets masked.
    /// </summary>
    public ReceivedResponse ToReceived() => new()
    {
        StatusCode = StatusCode,
        ReasonPhrase = ReasonPhrase,
        Headers = Headers,
        Body = Body,
        Truncated = Truncated,
        ContentType = ContentType,
        Duration = Duration,
        Size = Size,
        CertificateUnchecked = CertificateUnchecked
    };
}
