namespace SylaZa.Domain.Sending;

/// <summary>
///   Signs a request the way AWS SigV4 wants it, which is the part nobody ships right: it is
///   not a header added to a request, it is a second pass **over the whole request**, and the
///   signature covers the canonical request, so a byte that changes after signing breaks it.
/// </summary>
public static class AwsSigV4Signer
{
  /// <summary>Every algorithm the protocol runs its digests through is SHA-256.</summary>
  public const string Algorithm = "AWS4-HMAC-SHA256";

  public const string UnsignedPayload = "UNSIGNED-PAYLOAD";

  private const string S3 = "s3";

  private const string DateHeader = "X-Amz-Date";

  private const string ContentHashHeader = "X-Amz-Content-Sha256";

  private const string TokenHeader = "X-Amz-Security-Token";

  /// <summary>
  ///   The headers SigV4 picks, so a user does not get to add them: `X-Amz-Date` has to be the
  ///   moment the signature was made, and the other two have to match what was signed.
  /// </summary>
  public static IReadOnlyList<string> WorkedOutHeaders { get; } =
  [
    DateHeader,
    ContentHashHeader,
    TokenHeader,
  ];

  public static AwsSigV4Signature Sign(AwsSigV4Request request, AwsSigning signing, DateTimeOffset instant)
  {
    ArgumentNullException.ThrowIfNull(request);
    ArgumentNullException.ThrowIfNull(signing);

    // Both the timestamp and the scope date come from this one UTC instant. Around midnight, both
    // still agree on the day.
    var now = instant.ToUniversalTime();
    var timestamp = now.ToString("yyyyMMdd'T'HHmmss'Z'", System.Globalization.CultureInfo.InvariantCulture);
    var date = now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
    var scope = $"{date}/{signing.Region}/{signing.Service}/aws4_request";

    // `Host` is the request's own; the `x-amz-` headers are the signer's, and they are
    // part of what gets signed, so they cannot be added after the fact.
    var all = new List<HttpHeader> { new(DateHeader, timestamp) };
    if (request.SendsPayloadHash)
    {
      all.Add(new(ContentHashHeader, request.PayloadHash));
    }
    // A null or empty token adds no header, so it is neither sent nor signed.
    if (!string.IsNullOrEmpty(signing.SessionToken))
    {
      all.Add(new(TokenHeader, signing.SessionToken));
    }

    // Names are lowercased before grouping, so `Host` and `host` merge into one entry. Values of
    // repeated headers are joined with commas in their incoming order, with the request's own
    // headers before the signer's. Groups are sorted ordinally, and the canonical headers and the
    // SignedHeaders list must share that order.
    var signed = request.Headers
      .Concat(all)
      .GroupBy(header => header.Name.ToLowerInvariant(), StringComparer.Ordinal)
      .OrderBy(group => group.Key, StringComparer.Ordinal)
      .Select(group => (name: group.Key, value: string.Join(',', group.Select(header => Trimmed(header.Value)))))
      .ToList();
    var signedHeaders = string.Join(';', signed.Select(header => header.name));

    var canonicalRequest = string.Join(
      '\n',
      request.Method,
      CanonicalPath(request.Path, signing.Service),
      CanonicalQuery(request.Query),
      string.Concat(signed.Select(header => $"{header.name}:{header.value}\n")),
      signedHeaders,
      request.PayloadHash
    );

    var stringToSign = string.Join('\n', Algorithm, timestamp, scope, Hex(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(canonicalRequest))));

    // Four HMACs derive the key, each keyed by what the previous one produced, and a fifth
    // signs — which is the whole point of SigV4: a leaked key is only good for one day,
    // one region, one service.
    var key = Hmac(Hmac(Hmac(Hmac(Hmac(
      System.Text.Encoding.UTF8.GetBytes("AWS4" + signing.SecretKey), date), signing.Region), signing.Service), "aws4_request"), stringToSign);
    // The fifth HMAC, keyed by the derived key over the string to sign, is the signature itself.
    // It goes out as lowercase hex.
    var signature = Hex(key);

    var authorization = $"{Algorithm} Credential={signing.AccessKeyId}/{scope}, SignedHeaders={signedHeaders}, Signature={signature}";
    return new AwsSigV4Signature
    {
      CanonicalRequest = canonicalRequest,
      StringToSign = stringToSign,
      Signature = signature,
      Authorization = authorization,
      Headers = [.. all, new("Authorization", authorization)],
    };
  }

  /// <summary>The signable shape of a request that is about to leave, whatever node produced it.</summary>
  public static AwsSigV4Request RequestOf(OutgoingRequest request, string payloadHash)
  {
    ArgumentNullException.ThrowIfNull(request);
    ArgumentNullException.ThrowIfNull(payloadHash);

    var uri = request.Address.Value;

    // SigV4 signs the host, so it has to be here even when the request's headers do not carry it.
    var headers = request.Headers.Any(header => string.Equals(header.Name, "Host", StringComparison.OrdinalIgnoreCase))
      ? request.Headers
      : [new HttpHeader("Host", uri.IsDefaultPort ? uri.IdnHost : $"{uri.IdnHost}:{uri.Port}"), .. request.Headers];

    return new AwsSigV4Request
    {
      Method = request.Method.Name,
      Path = uri.AbsolutePath,
      Query = uri.Query.TrimStart('?'),
      Headers = headers,
      PayloadHash = payloadHash,
      SendsPayloadHash = true,
    };
  }

  /// <summary>All the headers SigV4 picked for <paramref name="request" />, ready to go out.</summary>
  public static IReadOnlyList<HttpHeader> HeadersOf(OutgoingRequest request, ReadOnlySpan<byte> payload, DateTimeOffset instant)
  {
    ArgumentNullException.ThrowIfNull(request);

    var signing = request.Signing ?? throw new ArgumentException("The request is signed by nothing.", nameof(request));
    // When the body is not signed, the literal `UNSIGNED-PAYLOAD` stands in for its hash, both in
    // the canonical request and in the content-hash header.
    var payloadHash = signing.SignBody
      ? Hex(System.Security.Cryptography.SHA256.HashData(payload))
      : UnsignedPayload;
    return Sign(RequestOf(request, payloadHash), signing, instant).Headers;
  }

  public static bool IsWorkedOut(string name)
  {
    ArgumentNullException.ThrowIfNull(name);
    // The lookup ignores case, so `x-amz-date` counts as the signer's header too.
    return WorkedOutHeaders.Contains(name, StringComparer.OrdinalIgnoreCase);
  }

  /// <summary>
  ///   S3 takes the path as it is given and encodes it once, without normalizing it, so
  ///   `a/../b` stays as written there. Every other service gets its path normalized first.
  /// </summary>
  private static string CanonicalPath(string path, string service)
  {
    if (string.Equals(service, S3, StringComparison.Ordinal))
    {
      // The path is unescaped before it is encoded, so an incoming `%20` is not encoded a second
      // time into `%2520`. An empty path signs as `/`.
      return path.Length == 0 ? "/" : Encode(Uri.UnescapeDataString(path), keepSlash: true);
    }

    var segments = new List<string>();
    foreach (var segment in path.Split('/'))
    {
      switch (segment)
      {
        case "": continue;
        case ".": continue;
        // A `..` at the root has nothing to pop and is dropped, so `/../a` signs as `/a`.
        case ".." when segments.Count > 0: segments.RemoveAt(segments.Count - 1); continue;
        case "..": continue;
      }
      segments.Add(segment);
    }

    // A trailing slash survives only when at least one segment remains. `/a/b/..` gives `/a/`,
    // while `/..` and `/` both give `/`.
    var trailing = segments.Count > 0
      && (path.EndsWith('/') || path.EndsWith("/.", StringComparison.Ordinal) || path.EndsWith("/..", StringComparison.Ordinal));
    return Encode("/" + string.Join('/', segments) + (trailing ? "/" : string.Empty), keepSlash: true);
  }

  /// <summary>
  /// Pairs are sorted by encoded name, then by encoded value. A key without `=` gets an empty
  /// value, so `b&amp;a=1` becomes `a=1&amp;b=`.
  /// </summary>
  private static string CanonicalQuery(string query) =>
    string.Join('&', query
      .Split('&', StringSplitOptions.RemoveEmptyEntries)
      .Select(pair => pair.Split('=', 2))
      .Select(pair => (
        Encode(Uri.UnescapeDataString(pair[0]), keepSlash: false),
        Encode(Uri.UnescapeDataString(pair.Length > 1 ? pair[1] : string.Empty), keepSlash: false)
      ))
      .OrderBy(pair => pair.Item1, StringComparer.Ordinal)
      .ThenBy(pair => pair.Item2, StringComparer.Ordinal)
      .Select(pair => pair.Item1 + "=" + pair.Item2));

  /// <summary>
  ///   SigV4's own escaping, not the URI's: `A-Za-z0-9-._~` is the unreserved set and every
  ///   byte outside it becomes an uppercase `%XX` — including a `/` that has to stay a `/` in
  ///   a path but become `%2F` in a query.
  /// </summary>
  private static string Encode(string text, bool keepSlash)
  {
    var builder = new System.Text.StringBuilder(text.Length);
    foreach (var value in System.Text.Encoding.UTF8.GetBytes(text))
    {
      // Each UTF-8 byte is tested on its own. A byte of 0x80 or above never falls in the ASCII
      // ranges, so `é` (C3 A9) always becomes `%C3%A9`.
      var character = (char)value;
      if (character is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or (>= '0' and <= '9') or '-' or '_' or '.' or '~' || (keepSlash && character == '/'))
      {
        builder.Append(character);
        continue;
      }
      builder.Append('%').Append(value.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
    }
    return builder.ToString();
  }

  /// <summary>
  /// Only spaces are collapsed, so `a   b ` becomes `a b`. Tabs and other whitespace stay as given.
  /// </summary>
  private static string Trimmed(string value) =>
    string.Join(' ', value.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

  private static byte[] Hmac(byte[] key, string data) => System.Security.Cryptography.HMACSHA256.HashData(key, System.Text.Encoding.UTF8.GetBytes(data));

  private static string Hex(byte[] bytes) => Convert.ToHexStringLower(bytes);
}
