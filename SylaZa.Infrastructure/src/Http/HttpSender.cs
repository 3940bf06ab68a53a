using System.Buffers;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SylaZa.Application.Sending;
using SylaZa.Domain.Cookies;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.Files;
using Authorization = SylaZa.Domain.Sending.Authorization;
using Error = Jalronor.Sdk.Domain.Error;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Infrastructure.Http;

/// <summary>Sends the one <see cref="OutgoingRequest"/> every other piece prepares, and hands back what the server sent. One client per send, for the whole chain of redirects it follows; certificates and proxy follow the settings <see cref="SendOptions"/> passes in. A refusal or a fault comes back as a <see cref="SendFailure"/> naming what went wrong, never thrown across the application boundary, and a cancellation surfaces as one of those too.</summary>
internal sealed class HttpSender : IHttpSender
{
    /// <summary>
    /// The statuses that, alone, still read as the root being unknown or unverifiable rather than
    /// the certificate being wrong.
    /// </summary>
    private const X509ChainStatusFlags RootStatuses =
        X509ChainStatusFlags.UntrustedRoot
        | X509ChainStatusFlags.RevocationStatusUnknown
        | X509ChainStatusFlags.PartialChain
        | X509ChainStatusFlags.OfflineRevocation;

    /// <summary>
    /// At least one of these must be present for the failure to be about the root.
    /// </summary>
    private const X509ChainStatusFlags UnknownRoot = X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain;

    /// <summary>The authority hash a signed request declares for a body that is not read and hashed at send time.</summary>
    private const string SigningDecided = "UNSIGNED-PAYLOAD";

    /// <summary>Bounds the opening of the connection itself, separately from the request's <see cref="SendOptions.Timeout"/>, which measures the whole life of the request.</summary>
    public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

    /// <summary>The statuses that are a redirect worth following. 304 names a cached response and is not followed.</summary>
    private static readonly HashSet<HttpStatusCode> Redirects =
    [
        HttpStatusCode.Ambiguous,
        HttpStatusCode.Moved,
        HttpStatusCode.Found,
        HttpStatusCode.RedirectMethod,
        HttpStatusCode.RedirectKeepVerb,
        HttpStatusCode.PermanentRedirect,
    ];

    public static string Version { get; } = VersionOfThisProcess();

    private readonly SendingHandlers _handlers;
    private readonly ISendOptionsSource _options;
    private readonly ClientCertificates _certificates;
    private readonly ServerAuthorities _authorities;
    private readonly IMachineFiles _files;
    private readonly TimeProvider _clock;

    public HttpSender(
        SendingHandlers handlers,
        ISendOptionsSource options,
        ClientCertificates certificates,
        ServerAuthorities authorities,
        IMachineFiles files,
        TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(handlers);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(certificates);
        ArgumentNullException.ThrowIfNull(authorities);
        ArgumentNullException.ThrowIfNull(files);
        ArgumentNullException.ThrowIfNull(clock);

        _handlers = handlers;
        _options = options;
        _certificates = certificates;
        _authorities = authorities;
        _files = files;
        _clock = clock;
    }

    /// <summary>The handler a send goes through: no automatic redirects or cookies, the proxy and certificate checks the settings ask for, and the client certificate when one was granted.</summary>
    public static SocketsHttpHandler Handler(SendOptions options, X509Certificate2? certificate = null, ServerTrust? trust = null)
    {
        ArgumentNullException.ThrowIfNull(options);

        var handler = new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate | DecompressionMethods.Brotli,
            UseCookies = false,
            UseProxy = options.Proxy.Mode != ProxyMode.None,
            ConnectTimeout = ConnectTimeout,
        };

        // In manual mode with an address that does not parse, Proxy stays unset. UseProxy is still
        // true, so the handler falls back to its default proxy.
        if (options.Proxy.Mode == ProxyMode.Manual && ProxySettings.TryParseAddress(options.Proxy.Address, out var proxyAddress))
        {
            handler.Proxy = new ManualProxy(options.Proxy, proxyAddress, options.ProxyPassword);
        }

        handler.SslOptions.RemoteCertificateValidationCallback = !options.ValidateCertificates
            ? (RemoteCertificateValidationCallback)AcceptAny
            : trust is null
                ? (RemoteCertificateValidationCallback)RefuseUntrusted
                : (sender, presented, chain, errors) =>
                {
                    // Throwing rather than returning false carries the chain details out of the
                    // handshake. The handshake fault wraps this exception, and Failure digs it
                    // back out.
                    if (!trust.Validation(sender, presented, chain, errors))
                        throw Untrusted(chain, errors, trust.AuthoritiesOnly);
                    return true;
                };

        if (certificate is not null)
        {
            handler.SslOptions.ClientCertificates = new X509CertificateCollection { certificate };
            // Always offers the granted certificate, whatever the server's list of acceptable
            // issuers, so a server that names no issuers still gets one.
            handler.SslOptions.LocalCertificateSelectionCallback = (_, _, _, _, _) => certificate;
        }

        return handler;
    }

    /// <summary>One <see cref="HttpClient"/> per send, for the whole chain of redirects it follows.</summary>
    public async Task<SendOutcome> SendAsync(OutgoingRequest request, SendTransfer transfer, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(transfer);

        SendOptions options;
        ServerTrust? trust;
        X509Certificate2? certificate;
        try
        {
            options = await _options.CurrentAsync(cancellationToken).ConfigureAwait(false);
            (trust, var trustRefusal) = await _authorities.ForAsync(options, cancellationToken).ConfigureAwait(false);
            // A refusal found in the trust settings stops the send before any connection is
            // attempted.
            if (trustRefusal is not null) return SendOutcome.Of(trustRefusal);

            (certificate, var refusal) = await _certificates.ForAsync(options, request.Address.Value, cancellationToken).ConfigureAwait(false);
            if (refusal is not null) return SendOutcome.Of(refusal);
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
            return SendOutcome.Of(SendFailure.Cancelled());
        }
        catch (Exception fault)
        {
            return SendOutcome.Of(SendFailure.Other(fault.Message));
        }

        // The timer runs on the injected clock, so tests can move time forward without waiting.
        using var timeout = new CancellationTokenSource(options.Timeout, _clock);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);
        using var challengedClient = request.Challenge is { } challenge
            ? ChallengedClient(challenge, request.Address.Value, options, certificate, trust)
            : null;

        // A challenged client's handler is built for this send alone, and the certificate goes with it.
        using var ownedCertificate = challengedClient is null ? null : certificate;
        // A rented handler is shared, so the client must not dispose it. Only the lease returns
        // it. A challenged send builds its own handler and never rents one.
        using var lease = challengedClient is null ? _handlers.Rent(options, certificate, trust) : null;
        using var client = lease is not null
            ? new HttpClient(lease.Handler, disposeHandler: false) { Timeout = Timeout.InfiniteTimeSpan }
            : null;

        var address = request.Address.Value;
        var jar = request.Cookies;
        var writtenHeaders = request.Headers;

        // A header the jar already sends is not sent a second time by the headers the method wrote.
        var sending = request with { Headers = jar?.Over(writtenHeaders, address, _clock.GetUtcNow()) ?? writtenHeaders };

        var received = new List<CookiesReceived>();
        SendOutcome OutcomeOf(SendFailure failure) =>
            SendOutcome.Of(failure) with { Cookies = received };

        // Each bit of progress pushes the deadline a full timeout further out. The timeout
        // therefore bounds idle time between transfers, not the whole transfer, and a long but
        // moving download is not cut off.
        var meter = new TransferMeter(transfer.Progress, _clock, () => timeout.CancelAfter(options.Timeout));

        bool transferring = false;
        HttpRequestMessage? message = null;
        HttpResponseMessage? response = null;
        try
        {
            long started = _clock.GetTimestamp();
            int redirects = 0;
            RequestAddress next = default!;
            Error error = default!;

            // Loops rather than recurses: each redirect disposes its response before the next request replaces the old one.
            while (true)
            {
                var (built, knownLength, stopped) =
                    await MessageAsync(sending, meter, linked.Token).ConfigureAwait(false);
                if (stopped is not null) return stopped;

                message = built!;

                // Only the first hop is signed. Every redirect hop also clears Signing, because
                // the signature covers the original address and method.
                if (redirects == 0 && request.Signing is not null)
                {
                    await SignAsync(message, sending, linked.Token).ConfigureAwait(false);
                }

                meter.Sending(knownLength);

                response = await (challengedClient ?? client)!.SendAsync(
                    message, HttpCompletionOption.ResponseHeadersRead, linked.Token).ConfigureAwait(false);

                // Cookies are taken from every hop, redirects included, before the redirect
                // decision. A cookie set by a redirecting response therefore reaches the jar in
                // time for the next hop.
                var set = SetCookiesOf(response);
                if (set.Count > 0)
                {
                    received.Add(new CookiesReceived(address, set));
                    // With no jar, cookies are only reported back in the outcome and never sent
                    // on.
                    jar = jar?.Receive(address, set, _clock.GetUtcNow());
                }

                // A redirect that cannot be parsed into a request address is not followed. The
                // redirect response itself is then returned as the result.
                if (options.FollowRedirects
                    && RedirectOf(response, address) is { } target
                    && RequestAddress.TryParse(target.AbsoluteUri, out next, out error))
                {
                    // Checked before building the next hop. With a maximum of 5, the sixth
                    // redirect response is what fails, and five hops have already been followed.
                    if (redirects >= options.MaximumRedirects)
                    {
                        return OutcomeOf(SendFailure.RedirectsRanOut(
                            options.MaximumRedirects,
                            $"The server kept redirecting after {options.MaximumRedirects} redirects, the most a request follows."));
                    }

                    var turnsIntoAGet = TurnsIntoAGet(response.StatusCode, sending.Method);
                    // Filtered against the original request's host, not the previous hop's, so a
                    // cookie header survives only while the chain stays on the starting host.
                    writtenHeaders = WrittenFor(request, writtenHeaders, next, turnsIntoAGet);
                    sending = sending with
                    {
                        Method = turnsIntoAGet ? HttpMethod.Get : sending.Method,
                        Address = next,
                        Headers = jar?.Over(writtenHeaders, next.Value, _clock.GetUtcNow()) ?? writtenHeaders,
                        Body = turnsIntoAGet ? RequestBody.None : sending.Body,
                        Signing = null,
                    };
                    address = target;

                    // Each hop's response and message are disposed before looping, so the
                    // connection frees up and the finally block only ever sees the last pair.
                    response.Dispose();
                    response = null;
                    message.Dispose();
                    message = null;
                    redirects++;
                    continue;
                }

                transferring = true;
                meter.Receiving(response.Content.Headers.ContentLength);

                var (taken, size, truncated) = await BodyAsync(response.Content,
                    transfer.MostRead is { } mostRead && mostRead < options.MaximumStoredBodyBytes
                        ? options with { MaximumStoredBodyBytes = mostRead }
                        : options,
                    transfer.Body, meter, linked.Token).ConfigureAwait(false);
                var elapsed = _clock.GetElapsedTime(started);

                meter.Done();

                var responseModel = new ReceivedResponse
                {
                    StatusCode = (int)response.StatusCode,
                    ReasonPhrase = response.ReasonPhrase ?? string.Empty,
                    Headers = Headers(response),
                    Body = taken,
                    Truncated = truncated,
                    ContentType = response.Content.Headers.NonValidated.TryGetValues("Content-Type", out var contentType) ? contentType.ToString() : null,
                    Duration = elapsed,
                    Size = size,
                    CertificateUnchecked = !options.ValidateCertificates && address.Scheme == Uri.UriSchemeHttps,
                    Cookies = received,
                };

                return SendOutcome.Of(responseModel);
            }
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
            return OutcomeOf(SendFailure.Cancelled());
        }
        catch (Exception) when (timeout.IsCancellationRequested)
        {
            // A stall when the transfer moved at all, see [TransferMeter.ReceivedSoFar].
            return OutcomeOf(transferring
                ? SendFailure.Stalled(meter.ReceivedSoFar, options.Timeout)
                : SendFailure.TimedOut(options.Timeout));
        }
        catch (Exception exception) when (Inner<FileChangedException>(exception) is { } changed)
        {
            return SendOutcome.OfAFileChanged(changed.Path);
        }
        catch (Exception exception)
        {
            return OutcomeOf(Failure(exception, address));
        }
        finally
        {
            response?.Dispose();
            message?.Dispose();
        }
    }

    /// <summary>The client a request carrying <paramref name="challenge"/> sends through: one that answers a 401 or 407 itself with those credentials, and otherwise exactly the one the rest of the settings build.</summary>
    private static HttpClient ChallengedClient(
        ChallengeCredential challenge,
        Uri address,
        SendOptions options,
        X509Certificate2? certificate,
        ServerTrust? trust)
    {
        // A prefix - the address with its path and query stripped - stands for the whole destination here.
        var credentials = new CredentialCache
        {
            {
                new Uri(address.GetLeftPart(UriPartial.Authority)),
                challenge.Scheme is ChallengeScheme.Ntlm
                    ? "NTLM"
                    : "Digest",
                new NetworkCredential(challenge.User, challenge.Password, challenge.Domain)
            },
        };

        var handler = Handler(options, certificate, trust);
        handler.Credentials = credentials;
        // Credentials go out only in answer to a challenge, never on the first request.
        handler.PreAuthenticate = false;
        return new HttpClient(handler, disposeHandler: true) { Timeout = Timeout.InfiniteTimeSpan };
    }

    /// <summary>Adds the AWS SigV4 headers to the first hop, hashing the body only when the signing asks for it.</summary>
    private async Task SignAsync(HttpRequestMessage message, OutgoingRequest request, CancellationToken cancellationToken)
    {
        var signing = request.Signing!;

        string payloadHash;
        if (signing.SignBody)
        {
            payloadHash = Convert.ToHexStringLower(await HashAsync(message.Content, cancellationToken).ConfigureAwait(false));
        }
        else payloadHash = SigningDecided;

        foreach (var header in AwsSigV4Signer.Sign(AwsSigV4Signer.RequestOf(request, payloadHash), signing, _clock.GetUtcNow()).Headers)
            message.Headers.TryAddWithoutValidation(header.Name, header.Value);
    }

    private static async Task<byte[]> HashAsync(HttpContent? content, CancellationToken cancellationToken)
    {
        using var hash = SHA256.Create();

        // A discarding stream: nothing needs the bytes, only their hash.
        var hashing = new CryptoStream(Stream.Null, hash, CryptoStreamMode.Write);
        await using (hashing.ConfigureAwait(false))
        {
            if (content is not null)
            {
                await content.CopyToAsync(hashing, cancellationToken).ConfigureAwait(false);
            }
            await hashing.FlushFinalBlockAsync(cancellationToken).ConfigureAwait(false);
        }

        return hash.Hash!;
    }

    /// <summary>The message a hop goes out as, with the declared length of its content, or the refusal its content could not be built for.</summary>
    private async Task<(HttpRequestMessage? Message, long? KnownLength, SendOutcome? Stopped)> MessageAsync(
        OutgoingRequest request, TransferMeter meter, CancellationToken cancellationToken)
    {
        var (content, knownLength, stopped) = await ContentAsync(request.Body, request.Files, meter, cancellationToken).ConfigureAwait(false);

        if (stopped is not null) return (null, null, stopped);

        var message = new HttpRequestMessage(Method(request.Method), request.Address.Value);
        message.Content = content;

        foreach (var header in request.Headers)
        {
            // A header that the request headers reject, such as a Content- header, is tried on the
            // content instead. An empty body is created to hold it when there is none.
            if (!message.Headers.TryAddWithoutValidation(header.Name, header.Value))
            {
                message.Content ??= new ReadOnlyMemoryContent(ReadOnlyMemory<byte>.Empty);
                message.Content.Headers.TryAddWithoutValidation(header.Name, header.Value);
            }
        }
        // A User-Agent written on the request wins. Only otherwise is the default added.
        if (!message.Headers.NonValidated.Contains("User-Agent"))
        {
            message.Headers.UserAgent.Add(new ProductInfoHeaderValue("Renromex", Version));
        }

        return (message, knownLength, null);
    }

    /// <summary>The content a request goes out with, or the refusal the client could not start for.</summary>
    private async Task<(HttpContent? Content, long? KnownLength, SendOutcome? Stopped)> ContentAsync(
        RequestBody body, IReadOnlyDictionary<string, long> sizes, TransferMeter meter, CancellationToken cancellationToken)
    {
        if (body.Kind == RequestBodyKind.Multipart)
        {
            return await MultipartAsync(body, sizes, meter, cancellationToken).ConfigureAwait(false);
        }

        long? knownLength = null;
        HttpContent? content;
        switch (body.Kind)
        {
            case RequestBodyKind.GraphQl:
            case RequestBodyKind.Text:
            case RequestBodyKind.Xml:
            case RequestBodyKind.Json:
                content = new StringContent(body.SentText, Encoding.UTF8);
                break;
            case RequestBodyKind.Form:
                content = new FormUrlEncodedContent(body.SentFields);
                break;
            // A file body with no path goes out as an empty body, not as a refusal.
            case RequestBodyKind.Binary when body.Path.Length == 0:
                content = new ByteArrayContent([]);
                break;
            case RequestBodyKind.Binary:
                var (file, stopped) = await FileAsync(body.Path, sizes, meter, cancellationToken).ConfigureAwait(false);
                if (stopped is not null) return (null, null, stopped);
                content = file!;
                // The length is taken from the file content, so progress knows the total before
                // sending.
                knownLength = file!.Headers.ContentLength;
                break;
            default:
                content = null;
                break;
        }

        // StringContent and its siblings set a default content type. Clearing it means the only
        // Content-Type sent is the one the written headers supply.
        if (content is not null) content.Headers.ContentType = null;
        return (content, knownLength, null);
    }

    /// <summary>A body of upload parts, as a MIME multipart - plain text fields and files, each with the content type it was given, and files named by their file name.</summary>
    private async Task<(HttpContent? Content, long? KnownLength, SendOutcome? Stopped)> MultipartAsync(
        RequestBody body, IReadOnlyDictionary<string, long> sizes, TransferMeter meter, CancellationToken cancellationToken)
    {
        var form = new MultipartFormDataContent
        {
            HeaderEncodingSelector = (_, _) => Encoding.UTF8,
        };
        var toSend = 0L;

        try
        {
            foreach (var part in body.SentParts)
            {
                var disposition = new ContentDispositionHeaderValue("form-data") { Name = Quoted(part.Name) };

                HttpContent content;
                if (part.Kind == MultipartPartKind.File)
                {
                    if (part.HasFile)
                    {
                        var (file, stopped) = await FileAsync(part.Value, sizes, meter, cancellationToken).ConfigureAwait(false);
                        if (stopped is not null)
                        {
                            // Disposing the form also disposes the parts already added, including
                            // opened files.
                            form.Dispose();
                            return (null, null, stopped);
                        }
                        content = file!;
                        // The total counts file parts only. Text fields and multipart framing are
                        // not included, so it is an estimate for progress.
                        toSend += file!.Headers.ContentLength.GetValueOrDefault();
                    }
                    else content = new ByteArrayContent([]);

                    disposition.FileName = Quoted(FileMediaTypes.NameOf(part.Value));
                }
                else content = new StringContent(part.Value, Encoding.UTF8);

                // A part carries no content type unless one is given.
                content.Headers.ContentType = null;
                content.Headers.ContentDisposition = disposition;

                if (part.SentContentType is { } media)
                {
                    content.Headers.TryAddWithoutValidation("Content-Type", media);
                }

                form.Add(content);
            }
        }
        catch
        {
            form.Dispose();
            throw;
        }

        return (form, toSend, null);
    }

    /// <summary>What a file on disk contributes to the request, opened through the device's file service, or the refusal the client could not start for. A file shorter than the size it was declared with has changed and stops the send.</summary>
    private async Task<(StreamContent? Content, SendOutcome? Stopped)> FileAsync(string path, IReadOnlyDictionary<string, long> sizes, TransferMeter meter, CancellationToken cancellationToken)
    {
        var opened = await _files.OpenReadAsync(path, cancellationToken).ConfigureAwait(false);
        if (opened.Refusal is { } opening) return (null, SendOutcome.Of(path, opening));

        var file = opened.Content!;
        // Without a declared size, the file's current length is used. Being longer than declared
        // is allowed; the stream passes on only the declared bytes.
        long declared = sizes.TryGetValue(path, out var knownSize) ? knownSize : file.Length;
        if (file.Length < declared)
        {
            // Disposed here because no content took ownership of the file yet.
            await file.DisposeAsync().ConfigureAwait(false);
            return (null, SendOutcome.OfAFileChanged(path));
        }

        return (new StreamContent(new FileBodyStream(path, file.Content, declared, meter)), null);
    }

    /// <summary>One field's value as it goes on the form: backslash and quote escaped, wrapped in quotes.</summary>
    private static string Quoted(string text) =>
        "\"" + text.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("\"", "\\\"", StringComparison.Ordinal) + "\"";

    private static System.Net.Http.HttpMethod Method(HttpMethod method) => System.Net.Http.HttpMethod.Parse(method.Name);

    /// <summary>The absolute address a redirect response points at, resolved against the one the request went to. Null when the response is not a redirect, carries no `Location`, or would go from https down to http.</summary>
    private static Uri? RedirectOf(HttpResponseMessage response, Uri from)
    {
        if (!Redirects.Contains(response.StatusCode)) return null;
        if (response.Headers.Location is null || !Uri.TryCreate(from, response.Headers.Location, out var to)) return null;
        // An https to http redirect is not followed. The redirect itself then becomes the
        // response.
        return from.Scheme is "https" && to.Scheme is "http" ? null : to;
    }

    /// <summary>Whether the method follows this status across as a GET: a POST after 300, 301 or 302, or anything but HEAD after 303.</summary>
    private static bool TurnsIntoAGet(HttpStatusCode status, HttpMethod method) =>
        ((int)status is >= 300 and <= 302 && method.Name == HttpMethod.Post.Name)
        || (status == HttpStatusCode.RedirectMethod && method.Name != HttpMethod.Head.Name);

    /// <summary>The headers a hop carries on to the next request: authorization headers are dropped, a cookie header is kept only for the same host, and the content headers go when the next request drops its body.</summary>
    private static List<HttpHeader> WrittenFor(OutgoingRequest request, IReadOnlyList<HttpHeader> written, RequestAddress next, bool dropContentType) => written
        .Where(header => !Authorization.IsAuthorization(header.Name))
        .Where(header => string.Equals(next.Value.IdnHost, request.Address.Value.IdnHost, StringComparison.OrdinalIgnoreCase) || !IsCookie(header.Name))
        .Where(header => !dropContentType || !header.Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
        .ToList();

    private static bool IsCookie(string name) =>
        string.Equals(name, "Cookie", StringComparison.OrdinalIgnoreCase);

    /// <summary>The values of a response's `Set-Cookie` headers, one per cookie.</summary>
    private static List<string> SetCookiesOf(HttpResponseMessage response) =>
        response.Headers.NonValidated.TryGetValues("Set-Cookie", out var values) ? values.ToList() : [];

    private static bool AcceptAny(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors errors) => true;

    /// <summary>Accepts a certificate without errors and refuses any other as <see cref="UntrustedCertificateException"/>.</summary>
    private static bool RefuseUntrusted(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors errors)
    {
        if (errors is not SslPolicyErrors.None) throw Untrusted(chain, errors, authoritiesOnly: false);

        return true;
    }

    /// <summary>The trust failure, naming every chain status and policy error, and whether an untrusted or missing root is all that stood in the way.</summary>
    private static UntrustedCertificateException Untrusted(X509Chain? chain, SslPolicyErrors errors, bool authoritiesOnly)
    {
        // Distinct: the chain can repeat a status.
        var rejected = errors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors) && chain is not null
            ? chain.ChainStatus.Select(status => status.Status).Distinct().ToList()
            : [];

        // A root problem only counts as the whole story when the name matched and a certificate
        // was presented. Every chain status must then be root-related, with at least one being an
        // untrusted or partial root. UntrustedRoot plus OfflineRevocation qualifies; adding
        // NotTimeValid does not.
        var rootUntrusted = (errors & (SslPolicyErrors.RemoteCertificateNotAvailable | SslPolicyErrors.RemoteCertificateNameMismatch)) == 0
            && (rejected.Count > 0
                ? rejected.All(status => (status & ~RootStatuses) == 0)
                    && rejected.Any(status => (status & UnknownRoot) != 0)
                : authoritiesOnly && errors == SslPolicyErrors.None);

        var listed = rejected.Select(status => status.ToString()).ToList();
        if (errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch)) listed.Add(nameof(SslPolicyErrors.RemoteCertificateNameMismatch));
        if (errors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable)) listed.Add(nameof(SslPolicyErrors.RemoteCertificateNotAvailable));

        return new UntrustedCertificateException(
            listed.Count > 0 ? string.Join(", ", listed) : errors == SslPolicyErrors.None ? "UntrustedRoot" : errors.ToString(),
            rootUntrusted,
            authoritiesOnly);
    }

    /// <summary>The response's body as it fits the caps the settings set, read in 80 KiB chunks: what is shown is capped by <see cref="SendOptions.MaximumBodyBytes"/>, what is stored and counted by <see cref="SendOptions.MaximumStoredBodyBytes"/>, and the rest is left unread and marked truncated.</summary>
    private static async Task<(ReadOnlyMemory<byte> Body, long Size, bool Truncated)> BodyAsync(
        HttpContent content, SendOptions options, Stream? destination, TransferMeter meter, CancellationToken cancellationToken)
    {
        var stream = await content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        await using (stream.ConfigureAwait(false))
        {
            // The starting capacity is only a hint. An absent or negative length gives 0, and a
            // huge one is held to the shown cap, so a declared length cannot force a large
            // allocation.
            var shown = new MemoryStream((int)Math.Clamp(content.Headers.ContentLength.GetValueOrDefault(), 0L, options.MaximumBodyBytes));
            var chunk = ArrayPool<byte>.Shared.Rent(81920);
            long size = 0;
            var truncated = false;
            try
            {
                int read;
                while ((read = await stream.ReadAsync(chunk, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    // Per chunk, what is kept is whatever still fits under the stored cap. With a
                    // cap of 100,000, 90,000 already kept and 20,000 read, taken is 10,000. Once
                    // the cap is reached, taken is 0.
                    var taken = (int)Math.Min(read, Math.Max(0L, options.MaximumStoredBodyBytes - size));
                    // The shown copy has its own, possibly smaller cap. It only ever takes a
                    // prefix of what was kept, so shown never exceeds either cap.
                    var room = (int)Math.Max(0L, options.MaximumBodyBytes - shown.Length);
                    shown.Write(chunk, 0, Math.Min(room, taken));
                    if (destination is not null && taken > 0)
                    {
                        await destination.WriteAsync(chunk.AsMemory(0, taken), cancellationToken).ConfigureAwait(false);
                    }

                    size += taken;
                    meter.Received(taken);
                    // A chunk that did not fit whole means the cap was hit. The rest of the body
                    // stays unread; disposing the response then drops it.
                    if (taken < read)
                    {
                        truncated = true;
                        break;
                    }
                }

                if (destination is not null)
                {
                    await destination.FlushAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(chunk);
            }

            // GetBuffer hands over the stream's own array without copying it. The length bounds
            // the view, because the buffer can be larger than what was written.
            return (new ReadOnlyMemory<byte>(shown.GetBuffer(), 0, (int)shown.Length), size, truncated);
        }
    }

    /// <summary>Every response and content header, one entry per value.</summary>
    private static List<HttpHeader> Headers(HttpResponseMessage response) =>
        response.Headers.NonValidated
            .Concat(response.Content.Headers.NonValidated)
            .SelectMany(header => header.Value.Select(value => new HttpHeader(header.Key, value)))
            .ToList();

    /// <summary>The failure an exception from the send stands for.</summary>
    private static SendFailure Failure(Exception exception, Uri reached)
    {
        // A TimeoutException anywhere in the chain is the connect timeout. The request timeout
        // surfaces as cancellation and is caught earlier.
        if (Inner<TimeoutException>(exception) is not null) return SendFailure.TimedOut(ConnectTimeout);

        if (exception is HttpRequestException requestException)
        {
            switch (requestException.HttpRequestError)
            {
                case HttpRequestError.NameResolutionError:
                    return SendFailure.HostNotFound(reached.Host);
                case HttpRequestError.SecureConnectionError:
                    if (Inner<UntrustedCertificateException>(exception) is { } untrusted)
                    {
                        return SendFailure.Certificate(reached.Host, untrusted.Reason, untrusted.RootUntrusted, untrusted.AuthoritiesOnly);
                    }
                    return SendFailure.TlsRejected(reached.Host, Inner<AuthenticationException>(exception)?.Message ?? requestException.Message);
                case HttpRequestError.ConnectionError:
                    // Only refused connections and unresolved names get their own failure. Other
                    // socket errors fall through to the exception's message.
                    if (Inner<SocketException>(exception) is { SocketErrorCode: SocketError.ConnectionRefused })
                    {
                        return SendFailure.ConnectionRefused(reached.Host, reached.Port);
                    }
                    if (Inner<SocketException>(exception) is { SocketErrorCode: SocketError.HostNotFound or SocketError.NoData })
                    {
                        return SendFailure.HostNotFound(reached.Host);
                    }
                    break;
            }
        }

        return SendFailure.Other(exception.Message);
    }

    /// <summary>The innermost-first exception of type <typeparamref name="T"/> among the inner exceptions, else the exception itself when it is one.</summary>
    private static T? Inner<T>(Exception exception) where T : Exception
    {
        // Inner exceptions are searched from the outside in, and the first match wins. The
        // exception itself is checked last.
        for (var inner = exception.InnerException; inner is not null; inner = inner.InnerException)
        {
            if (inner is T found) return found;
        }
        return exception as T;
    }

    private static string VersionOfThisProcess()
    {
        var version = (Assembly.GetEntryAssembly() ?? typeof(HttpSender).Assembly)
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(version))
        {
            // Drops build metadata after '+'. 1.2.3+abc becomes 1.2.3.
            return version.Split('+')[0];
        }
        // Used when no informational version is set, so the User-Agent always has one.
        return "0.0.0";
    }
}
