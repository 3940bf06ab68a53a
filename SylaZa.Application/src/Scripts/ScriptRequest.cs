using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Domain;

namespace SylaZa.Application.Scripts;

/// <summary>
/// The request a script reaches through <c>pm.request</c>.
/// </summary>
/// <remarks>
/// Writes are buffered rather than applied; <see cref="Applied"/> produces the draft with them in place.
/// </remarks>
internal sealed class ScriptRequest
{
    private readonly List<(string Name, string Value)> _headers;
    private string _method;
    private string _url;
    private string _body;
    private string? _bodyFile;
    private bool _bodyWritten;
    private bool _changed;
    private readonly bool _readOnly;

    /// <param name="readOnly">A request that can be read but refuses to change.</param>
    public ScriptRequest(RequestDraft draft, bool readOnly = false)
    {
        _readOnly = readOnly;
        _method = draft.Method.Name;
        _url = draft.Url;
        // Disabled and unnamed headers are dropped here, so Applied writes back only the enabled
        // ones and all of them marked enabled.
        _headers = draft.Headers
            .Where(header => header.Enabled && header.Name.Length > 0)
            .Select(header => (header.Name, header.Value))
            .ToList();
        _body = TextOf(draft.Body);
        // Only a binary body keeps a file path; any other type reports bodyFile as null.
        _bodyFile = draft.Body.Type is BodyType.Binary ? draft.Body.BinaryPath : null;
    }

    /// <summary>What there is of one of the request's own fields.</summary>
    public string? Field(string field) => field switch
    {
        "method" => _method,
        "url" => _url,
        "body" => _body,
        "bodyFile" => _bodyFile,
        _ => null,
    };

    /// <summary>Buffers a change to one of the fields a script may change. Returns the refusal's name, or <c>null</c> once the change is in place.</summary>
    public string? Set(string field, string value)
    {
        if (_readOnly)
        {
            return "NoRequest";
        }

        switch (field)
        {
            case "method":
                {
                    // The method is trimmed and upper-cased before checking, so " get" is stored
                    // as "GET".
                    var name = value.Trim().ToUpperInvariant();
                    if (!MethodTranslation.TryToDomain(new RequestMethod { Name = name }, out _, out _))
                    {
                        return "InvalidMethod";
                    }

                    _method = name;
                    break;
                }
            case "url":
                {
                    // An address longer than 8000 characters is refused before it is parsed.
                    if (value.Length > ApiRequest.MaximumAddressLength ||
                        !RequestAddress.TryParse(value, out _, out _))
                    {
                        return "InvalidAddress";
                    }

                    _url = value;
                    break;
                }
            case "body":
                // The limit is 5 MiB of UTF-8 bytes, not characters: 5 * 1024 * 1024 = 5,242,880.
                if (System.Text.Encoding.UTF8.GetByteCount(value) > RequestBody.MaximumTextBytes)
                {
                    return "BodyTooLarge";
                }

                _body = value;
                // Writing a text body drops any binary file, so the file is no longer reported.
                _bodyFile = null;
                _bodyWritten = true;
                break;
            default:
                return "NoRequest";
        }

        // Only a change that is accepted marks the request; a refusal leaves Applied returning the
        // draft untouched.
        _changed = true;
        return null;
    }

    /// <summary>The first header of that name, which is the one <c>get</c> must return when several share it.</summary>
    public string? Header(string name) => _headers.FirstOrDefault(header =>
        string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase)) is var (_, value) ? value : null;

    /// <summary>Every header by name, in request order, as the pairs the prelude repacks into its object form.</summary>
    public string HeadersJson => ScriptResponse.PairsJson(_headers);

    /// <summary>Applies one change to the request's headers. Returns the refusal's name, or <c>null</c> once the change is in place.</summary>
    public string? ChangeHeader(string change, string name, string value)
    {
        if (_readOnly)
        {
            return "NoRequest";
        }

        if (!SylaZa.Domain.Requests.HeaderName.TryParse(name, out _, out _))
        {
            return "InvalidHeaderName";
        }

        // Line breaks and NUL are refused in a value so it cannot split into another header line;
        // remove ignores the value.
        if (change != "remove" && value.AsSpan().IndexOfAny('\r', '\n', '\0') >= 0)
        {
            return "HeaderLineBreak";
        }

        switch (change)
        {
            case "upsert":
                var first = _headers.FindIndex(header => string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase));
                if (first < 0)
                {
                    _headers.Add((name, value));
                }
                else
                {
                    // The first match keeps its position and original casing of the name, and
                    // later duplicates are removed from the end back so indexes below stay valid.
                    _headers[first] = (_headers[first].Name, value);
                    for (var later = _headers.Count - 1; later > first; later--)
                    {
                        if (string.Equals(_headers[later].Name, name, StringComparison.OrdinalIgnoreCase))
                        {
                            _headers.RemoveAt(later);
                        }
                    }
                }
                break;
            case "add":
                _headers.Add((name, value));
                break;
            case "remove":
                _headers.RemoveAll(header => string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase));
                break;
            default:
                return "NoRequest";
        }

        _changed = true;
        return null;
    }

    /// <summary>The draft with every buffered change applied, and the draft itself when there are none.</summary>
    public RequestDraft Applied(RequestDraft draft)
    {
        if (!_changed)
        {
            return draft;
        }

        // A body the script never wrote is kept as it was, binary included. A written JSON or XML
        // body keeps its type; any other type becomes text.
        var body = !_bodyWritten ? draft.Body
            : draft.Body.Type switch
            {
                BodyType.Json => draft.Body with { Json = _body },
                BodyType.Xml => draft.Body with { Xml = _body },
                _ => draft.Body with { Type = BodyType.Text, Text = _body },
            };

        return draft with
        {
            Method = RequestMethod.Known.FirstOrDefault(known => known.Name == _method) ?? new RequestMethod { Name = _method },
            Url = _url,
            Headers = [.._headers.Select(header => new RequestRow
            {
                Name = header.Name,
                Value = header.Value,
                Enabled = true,
            })],
            Body = body,
        };
    }

    private static string TextOf(BodyDraft body) => body.Type switch
    {
        BodyType.Json => body.Json,
        BodyType.Text => body.Text,
        BodyType.Xml => body.Xml,
        _ => string.Empty,
    };
}
