/*
 * Reads a pasted curl command line and turns it into a request description, or null when it cannot
 * be read. Read splits the text into words with CurlWords and checks that the first word is curl.
 * It then walks the remaining words, expanding short-letter clusters, and hands each option to one
 * Options instance through Take. Options collects headers, data pieces, form parts, auth inputs
 * and ignored names across those calls. Reading runs once at the end: it picks the method, adds
 * derived headers, pulls credentials out of the header list and builds the body. CurlReading holds
 * the result and compares its lists by content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SylaZa.Domain.Requests;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;
using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Transfer;

// curl 命令读取器
public static class CurlParser
{
	// 带值的短名：值可以紧接在字母后面，也可以是下一段
	private const string ShortWithValue = "XHdFubAeoxEUTwcrDKCyYzmtQP";

	// 读取 curl 命令行
	public static CurlReading Read(string text)
	{
		ArgumentNullException.ThrowIfNull(text);
		// CurlWords.Split may return null, and the property pattern below covers that as well as
		// an empty list.
		var words = CurlWords.Split(text.Trim());
		// Because && binds tighter than ||, this rejects an empty word list or a first word that
		// is neither "curl" nor "curl.exe" in any letter case.
		if (words is not { Count: > 0 }
			|| !string.Equals(words[0], "curl", StringComparison.OrdinalIgnoreCase)
			&& !string.Equals(words[0], "curl.exe", StringComparison.OrdinalIgnoreCase))
		{
			return null;
		}
		// With the program name dropped, args holds only options, their values and bare words.
		var args = words.Skip(1).ToArray();
		var options = new Options();
		for (var index = 0; index < args.Length; index++)
		{
			var arg = args[index];
			// A bare "--" has length 2, so it is not read as a long name.
			if (arg.StartsWith("--", StringComparison.Ordinal) && arg.Length > 2)
			{
				// Any long name outside both value sets is passed on as a flag with a null value.
				var hasValue = KnownWithValue.Contains(arg) || IgnoredWithValue.Contains(arg);
				// The ++index runs only when hasValue is true. A value-taking name as the last
				// word makes the whole reading null.
				if (hasValue && ++index >= args.Length)
				{
					return null;
				}
				// Long names are already canonical, so the canonical and written names are the
				// same string.
				options.Take(arg, arg, hasValue ? args[index] : null);
			}
			else if (arg.StartsWith('-') && arg.Length > 1)
			{
				// 短名可以连写（-sSL）；带值的吃掉本段剩下的，或者下一段
				for (var at = 1; at < arg.Length; at++)
				{
					var letter = arg[at];
					// Mapped letters reach the same cases in Take as their long names. An unmapped
					// letter keeps its "-x" spelling, reaches the default case and is listed as
					// ignored.
					var name = Shorts.GetValueOrDefault(letter, $"-{letter}");
					if (!ShortWithValue.Contains(letter))
					{
						options.Take(name, $"-{letter}", null);
						continue;
					}
					string value;
					if (at + 1 < arg.Length)
					{
						// For "-XPOST" the letter X is at index 1, so the value is "POST".
						value = arg[(at + 1)..];
					}
					else if (++index < args.Length)
					{
						value = args[index];
					}
					else
					{
						return null;
					}
					options.Take(name, $"-{letter}", value);
					// A value-taking letter ends the cluster. For "-sXPOST", s is taken as a flag,
					// then X takes "POST".
					break;
				}
			}
			else if (!string.IsNullOrWhiteSpace(arg))
			{
				// Only the first bare word becomes the address, and later bare words are dropped.
				// A --url seen after it does not replace it either.
				options.Address ??= arg;
			}
		}
		return options.Reading();
	}

	// 短名对应的长名
	private static readonly Dictionary<char, string> Shorts = new()
	{
		['X'] = "--request", ['H'] = "--header", ['d'] = "--data", ['F'] = "--form",
		['u'] = "--user", ['b'] = "--cookie", ['A'] = "--user-agent", ['e'] = "--referer",
		['G'] = "--get", ['I'] = "--head", ['k'] = "--insecure", ['L'] = "--location",
		['s'] = "--silent", ['i'] = "--include", ['v'] = "--verbose",
	};
	// 认识的、带值的
	private static readonly HashSet<string> KnownWithValue = new(StringComparer.Ordinal)
	{
		"--url", "--request", "--header", "--data", "--data-raw", "--data-binary",
		"--data-ascii", "--data-urlencode", "--json", "--form", "--form-string",
		"--user", "--cookie", "--user-agent", "--referer", "--oauth2-bearer", "--aws-sigv4",
	};
	// 认识的、无值的
	private static readonly HashSet<string> KnownFlags = new(StringComparer.Ordinal)
	{
		"--get", "--head", "--digest", "--ntlm", "--basic", "--compressed", "--insecure",
		"--location", "--silent", "--include", "--verbose",
	};
	// 带值的、不需要进请求的选项，认出来（为了能点名说）
	private static readonly HashSet<string> IgnoredWithValue = new(StringComparer.Ordinal)
	{
		"--max-time", "--connect-timeout", "--output", "--retry", "--retry-delay",
		"--retry-max-time", "--write-out", "--cacert", "--capath", "--cert", "--cert-type",
		"--key", "--key-type", "--pass", "--proxy", "--proxy-user", "--noproxy", "--resolve",
		"--connect-to", "--upload-file", "--limit-rate", "--max-redirs", "--interface",
		"--cookie-jar", "--range", "--dump-header", "--config", "--continue-at", "--proto",
		"--proto-redir", "--ciphers", "--dns-servers", "--request-target", "--unix-socket",
		"--abstract-unix-socket", "--local-port", "--keepalive-time", "--expect100-timeout",
		"--speed-time", "--speed-limit", "--time-cond", "--trace", "--trace-ascii", "--stderr",
		"--netrc-file", "--tls-max", "--variable", "--max-filesize", "--pinnedpubkey",
		"--crlfile", "--hostpubmd5", "--preproxy", "--socks4", "--socks4a", "--socks5",
		"--socks5-hostname", "--proxy-header", "--mail-from", "--mail-rcpt", "--ftp-port",
		"--quote", "--telnet-option", "--output-dir", "--doh-url", "--alt-svc", "--hsts",
		"--etag-save", "--etag-compare", "--login-options", "--service-name", "--proxy-cacert",
		"--proxy-cert", "--proxy-key", "--tlsuser", "--tlspassword", "--happy-eyeballs-timeout-ms",
		"--parallel-max", "--create-file-mode", "--url-query", "--form-escape",
	};

	// 一段数据；从文件来的（@文件）记下文件名
	private sealed record Piece(string Text, string File = null);

	// 选项，一个一个取，取值
	private sealed class Options
	{
		/// <summary>
		/// Headers are kept in command order. Reading may append Cookie and JSON headers, and
		/// Authentication may remove consumed ones.
		/// </summary>
		private readonly List<KeyValueEntry> _headers = [];
		private readonly List<string> _cookies = [];
		private readonly List<Piece> _data = [];
		private readonly List<MultipartPart> _parts = [];
		private readonly List<string> _ignored = [];
		private string _method;
		private string _user;
		private string _bearer;
		private string _aws;
		private bool _head;
		private bool _get;
		private bool _json;
		/// <summary>
		/// The last of --basic, --digest or --ntlm decides which scheme the -u credentials use.
		/// </summary>
		private RequestAuthKind _scheme = RequestAuthKind.Basic;

		public string Address { get; set; }

		// name：规范化后的名字；written：原文里写的名字
		public void Take(string name, string written, string value)
		{
			// Cases match the canonical name. The written spelling is used only when a name is
			// recorded as ignored.
			switch (name)
			{
				// Address 在里面判，不能用 when（那样写了，后面的地址会落到 default 里被记成忽略）
				case "--url":
					if (Address == null)
					{
						Address = value;
					}
					break;
				case "--request":
					_method = value;
					break;
				case "--header":
					Header(value);
					break;
				case "--user-agent":
					_headers.Add(Entry("User-Agent", value));
					break;
				case "--referer":
					_headers.Add(Entry("Referer", value));
					break;
				// For "a=1; " the value becomes "a=1". A --cookie value without '=' falls to the
				// default case and is listed as ignored.
				case "--cookie" when value.Contains('='):
					_cookies.Add(value.Trim().TrimEnd(';'));
					break;
				case "--data" or "--data-ascii" or "--data-binary":
					// For "@body.json" the piece keeps the text "@body.json" and records
					// "body.json" as its file.
					_data.Add(value.StartsWith('@') ? new Piece(value, value[1..]) : new Piece(value));
					break;
				// Raw data never refers to a file, even when it starts with '@'.
				case "--data-raw":
					_data.Add(new Piece(value));
					break;
				case "--json":
					_json = true;
					_data.Add(value.StartsWith('@') ? new Piece(value, value[1..]) : new Piece(value));
					break;
				case "--data-urlencode":
					_data.Add(new Piece(UrlEncoded(value)));
					break;
				case "--form":
					_parts.Add(Part(value));
					break;
				case "--form-string":
					_parts.Add(Text(value));
					break;
				case "--user":
					_user = value;
					break;
				case "--oauth2-bearer":
					_bearer = value;
					break;
				case "--aws-sigv4":
					_aws = value;
					break;
				case "--digest":
					_scheme = RequestAuthKind.Digest;
					break;
				case "--ntlm":
					_scheme = RequestAuthKind.Ntlm;
					break;
				case "--basic":
					_scheme = RequestAuthKind.Basic;
					break;
				case "--get":
					_get = true;
					break;
				case "--head":
					_head = true;
					break;
				case "--include" or "--verbose" or "--silent" or "--compressed" or "--insecure" or "--location":
					break;
				default:
					// Ignored names are kept once each, in order of first appearance and by their
					// written spelling, so "-o" and "--output" are separate entries.
					if (!_ignored.Contains(written, StringComparer.Ordinal))
					{
						_ignored.Add(written);
					}
					break;
			}
		}

		// 读完
		public CurlReading Reading()
		{
			// A null or empty address makes the whole reading null.
			if (Address is not { Length: > 0 })
			{
				return null;
			}
			HttpMethod method;
			if (_method is not null)
			{
				// An explicit method wins over --head, --get and the presence of data. A name that
				// HttpMethod.TryParse rejects makes the reading null.
				if (!HttpMethod.TryParse(_method, out method, out _))
				{
					return null;
				}
			}
			else
			{
				// Without -X, --head takes precedence over --get, and any data or form part
				// implies POST.
				method = _head ? HttpMethod.Head
					: _get ? HttpMethod.Get
					: _data.Count > 0 || _parts.Count > 0 ? HttpMethod.Post
					: HttpMethod.Get;
			}
			if (_json)
			{
				// Headers the user wrote win, because AddUnlessNamed skips a name that is already
				// present in any letter case.
				AddUnlessNamed("Content-Type", "application/json");
				AddUnlessNamed("Accept", "application/json");
			}
			if (_cookies.Count > 0)
			{
				_headers.Add(Entry("Cookie", string.Join("; ", _cookies)));
			}
			// Authentication removes the headers it consumes, so it has to run before the headers
			// are copied into the result.
			var auth = Authentication();
			string address = Address;
			RequestBody body;
			if (_get)
			{
				if (_data.Count > 0)
				{
					var query = string.Join('&', _data.Select(piece => piece.Text));
					address = address.Contains('?') ? address + "&" + query : address + "?" + query;
				}
				body = _parts.Count > 0 ? RequestBody.Multipart(_parts) : RequestBody.None;
			}
			else
			{
				body = Body();
			}
			return new CurlReading
			{
				Method = method,
				Address = address,
				Headers = [.._headers],
				Body = body,
				Auth = auth,
				Ignored = [.._ignored],
			};
		}

		// 要哪样的主体
		private RequestBody Body()
		{
			// Form parts take precedence over data, so data given together with -F is left out of
			// the body.
			if (_parts.Count > 0)
			{
				return RequestBody.Multipart(_parts);
			}
			if (_data.Count == 0)
			{
				return RequestBody.None;
			}
			// 内容类型从头里取（最后一个 Content-Type 算数）
			var mime = _headers.LastOrDefault(header => IsNamed(header, "Content-Type"))?.Value;
			// 只有一段、又是从文件来的，按文件发
			if (_data is [{ File: { } file }])
			{
				return RequestBody.Binary(file, mime);
			}
			// 多段数据用 & 拼起来
			var text = string.Join('&', _data.Select(piece => piece.Text));
			// 「数据是 JSON」：--json 说了，或者类型写着；没说的要翻内容
			var baseType = mime?.Split(';')[0].Trim();
			// A mime of "application/vnd.api+json; charset=utf-8" gives the base type
			// "application/vnd.api+json", which counts as JSON.
			bool json = _json || baseType is not null
				&& (baseType.EndsWith("/json", StringComparison.OrdinalIgnoreCase)
					|| baseType.EndsWith("+json", StringComparison.OrdinalIgnoreCase));
			if (!json)
			{
				// Empty text yields the default char, so empty data is never taken as JSON.
				var next = text.TrimStart().FirstOrDefault();
				// 看着像 JSON、也解析得通，才算 JSON
				json = next is '[' or '{' && JsonText.BreakOf(text) is null;
			}
			if (json)
			{
				return RequestBody.Json(text);
			}
			// 每段都是「名字=值」，就当表单
			var pairs = text.Split('&');
			// With no type or the urlencoded type, "a=1&b=2" becomes a form. "a=1&=2" and "a" do
			// not, because each pair needs a name before '='.
			if ((baseType is null || string.Equals(baseType, "application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
				&& pairs.All(pair => pair.IndexOf('=') > 0))
			{
				// QueryString.Read 读的是带问号的查询串
				return RequestBody.Form(QueryString.Read("?" + text));
			}
			return RequestBody.PlainText(text);
		}

		// 认证：-u、-H Authorization、--oauth2-bearer 翻出来；见一个不拿出来就丢。
		private CurlAuthentication Authentication()
		{
			// AWS signing needs both --aws-sigv4 and -u. A --aws-sigv4 without -u is not used.
			// Sources are tried in order: AWS, -u, --oauth2-bearer, then the Authorization header.
			if (_aws is not null && _user is not null)
			{
				var (keyId, secret) = UserAndPassword(_user);
				// --aws-sigv4 的格式是 aws:amz:区域:服务；-H 里的令牌和摘要头用完就去掉
				var token = Take("X-Amz-Security-Token");
				var hash = Take("X-Amz-Content-Sha256");
				// For "aws:amz:us-east-1:s3" the region is "us-east-1" and the service "s3".
				// Missing segments give empty strings.
				var parts = _aws.Split(':');
				return new CurlAuthentication
				{
					Kind = RequestAuthKind.AwsSignature,
					User = keyId,
					Secret = secret,
					Region = parts.Length > 2 ? parts[2] : string.Empty,
					Service = parts.Length > 3 ? parts[3] : string.Empty,
					SessionToken = token ?? string.Empty,
					SignBody = !string.Equals(hash, "UNSIGNED-PAYLOAD", StringComparison.Ordinal),
				};
			}
			if (_user is not null)
			{
				var (user, secret) = UserAndPassword(_user);
				// NTLM 的 -u 可以写成 域\用户
				var domain = string.Empty;
				if (_scheme is RequestAuthKind.Ntlm)
				{
					// For "CORP\alice" the domain is "CORP" and the user "alice". Only the first
					// backslash splits.
					var slash = user.IndexOf('\\');
					if (slash >= 0)
					{
						domain = user[..slash];
						user = user[(slash + 1)..];
					}
				}
				return new CurlAuthentication { Kind = _scheme, User = user, Secret = secret, Domain = domain };
			}
			if (_bearer is not null)
			{
				return new CurlAuthentication { Kind = RequestAuthKind.Bearer, Secret = _bearer };
			}
			// 已经在 -H Authorization 里的，翻一份出来；翻到了就从头里拿走，一份信息不两处
			var authorization = _headers.FirstOrDefault(header => IsNamed(header, "Authorization"));
			// "Bearer abc" splits into two trimmed parts. A value without a space yields one part
			// and no authentication.
			string[] parts1 = authorization?.Value.Split(' ', 2, StringSplitOptions.TrimEntries);
			if (parts1 is not [var scheme, var parameter])
			{
				return null;
			}
			CurlAuthentication parsed = null;
			if (string.Equals(scheme, "Bearer", StringComparison.OrdinalIgnoreCase) && parameter.Length > 0)
			{
				parsed = new CurlAuthentication { Kind = RequestAuthKind.Bearer, Secret = parameter };
			}
			else if (string.Equals(scheme, "Basic", StringComparison.OrdinalIgnoreCase))
			{
				// Basic：解开 base64，拆成用户和密码
				var decoded = Decoded(parameter);
				// A Basic value that fails to decode, or decodes without ':', leaves the header in
				// place and returns null.
				if (decoded is not null && decoded.Contains(':'))
				{
					var (user, secret) = UserAndPassword(decoded);
					parsed = new CurlAuthentication { Kind = RequestAuthKind.Basic, User = user, Secret = secret };
				}
			}
			// 认出来了，就从头里拿走
			if (parsed is not null)
			{
				// The header is removed only when a credential was actually read, so Digest or
				// other schemes stay as ordinary headers.
				_headers.Remove(authorization);
			}
			return parsed;
		}

		// 取一个名字，随取随走（一份信息不两处）
		private string Take(string name)
		{
			// Only the first matching header is removed and returned.
			var header = _headers.FirstOrDefault(each => IsNamed(each, name));
			if (header is null)
			{
				return null;
			}
			_headers.Remove(header);
			return header.Value;
		}

		// 头——「名字: 值」和分号无值两种
		private void Header(string value)
		{
			var colon = value.IndexOf(':');
			// "X-A: b" gives name "X-A" and value "b". A leading colon, a value without a colon or
			// semicolon, and a lone ";" are all dropped.
			if (colon > 0)
			{
				_headers.Add(Entry(value[..colon].Trim(), value[(colon + 1)..].Trim()));
			}
			else if (value.EndsWith(';') && value.Length > 1)
			{
				// curl 的约定：值留空的头写成「行尾带分号」，去掉分号，名字留下
				_headers.Add(Entry(value[..^1].Trim(), string.Empty));
			}
		}

		// 加一个没有的名字（自动加的 Content-Type/Accept：用户自己写过的头优先）
		private void AddUnlessNamed(string name, string value)
		{
			if (!_headers.Any(header => IsNamed(header, name)))
			{
				_headers.Add(Entry(name, value));
			}
		}

		// 一个头的名字，认它的大小写忽略相等
		private static bool IsNamed(KeyValueEntry header, string name)
			=> string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase);

		// 新头，默认启用
		private static KeyValueEntry Entry(string name, string value)
			=> new() { Name = name, Value = value, Enabled = true };

		// curl 的 用户:密码 拆成两段（没冒号的整串当用户，密码留空）
		private static (string User, string Secret) UserAndPassword(string credentials)
		{
			// Only the first colon splits, so "u:p:q" gives user "u" and secret "p:q".
			var split = credentials.IndexOf(':');
			return split < 0 ? (credentials, string.Empty) : (credentials[..split], credentials[(split + 1)..]);
		}

		// Basic 的 base64，解不开就当没读出来
		private static string Decoded(string encoded)
		{
			// Decoded bytes are never more than the input length, so a buffer of that size is
			// large enough.
			var buffer = new byte[encoded.Length];
			if (!Convert.TryFromBase64String(encoded, buffer, out var length))
			{
				return null;
			}
			return Encoding.UTF8.GetString(buffer, 0, length);
		}

		// --data-urlencode 的样子：有无「名字=」，或者「=值」
		private static string UrlEncoded(string value)
		{
			// "q=a b" keeps "q=" and encodes "a b". "=a b" and "a b" both encode only "a b".
			var split = value.IndexOf('=');
			return split < 0 ? QueryString.Encoded(value)
				: split == 0 ? QueryString.Encoded(value[1..])
				: value[..split] + "=" + QueryString.Encoded(value[(split + 1)..]);
		}

		// -F：文本或者附件，附件认分号上的属性
		private static MultipartPart Part(string value)
		{
			var split = value.IndexOf('=');
			var name = split < 0 ? value : value[..split];
			var text = split < 0 ? string.Empty : value[(split + 1)..];
			// Both '@' and '<' mark the part as a file part, and the marker is stripped.
			var attached = text.StartsWith('@') || text.StartsWith('<');
			if (attached)
			{
				text = text[1..];
			}
			string contentType = null;
			var type = text.IndexOf(";type=", StringComparison.OrdinalIgnoreCase);
			if (type >= 0)
			{
				// For "@photo.png;type=image/png;filename=x" the content type is "image/png" and
				// the text becomes "photo.png".
				contentType = text[(type + ";type=".Length)..].Split(';')[0].Trim();
				text = text[..type];
			}
			// 附件后面的其余分号属性丢掉，只留文件路径
			if (attached)
			{
				// Text parts keep any other semicolons as part of their value. File parts are cut
				// at the first one.
				var semicolon = text.IndexOf(';');
				if (semicolon >= 0)
				{
					text = text[..semicolon];
				}
			}
			return new MultipartPart
			{
				Name = name,
				Value = text,
				Enabled = true,
				Kind = attached ? MultipartPartKind.File : MultipartPartKind.Text,
				ContentType = contentType is { Length: > 0 } ? contentType : null,
			};
		}

		// --form-string
		private static MultipartPart Text(string value)
		{
			// The value after the first '=' is kept literally, with no '@', '<' or type handling.
			var split = value.IndexOf('=');
			return new MultipartPart
			{
				Name = split < 0 ? value : value[..split],
				Value = split < 0 ? string.Empty : value[(split + 1)..],
				Enabled = true,
			};
		}
	}
}

// curl 命令读出来的东西：方法、地址、头、主体、验证
public sealed record CurlReading
{
	/// <summary>
	/// Equals below compares Headers and Ignored element by element rather than by list reference.
	/// </summary>
	public required HttpMethod Method { get; init; }
	public required string Address { get; init; }
	public IReadOnlyList<KeyValueEntry> Headers { get; init; } = [];
	public RequestBody Body { get; init; } = RequestBody.None;
	// curl 写的验证（-u / -H Authorization / --oauth2-bearer / --aws-sigv4）
	public CurlAuthentication Auth { get; init; }
	// 认出来但不会对进请求里的选项（--max-time、--output……），留着好报给用户看
	public IReadOnlyList<string> Ignored { get; init; } = [];

	// 列表按内容比较
	public bool Equals(CurlReading other)
		=> other is not null
			&& Method == other.Method
			&& string.Equals(Address, other.Address, StringComparison.Ordinal)
			&& Headers.SequenceEqual(other.Headers)
			&& Body.Equals(other.Body)
			&& object.Equals(Auth, other.Auth)
			&& Ignored.SequenceEqual(other.Ignored, StringComparer.Ordinal);

	/// <summary>
	/// The hash follows Equals, adding each header and each ignored name in order, and hashes
	/// Address and Ignored ordinally. Readings that compare equal therefore hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		var hash = new HashCode();
		hash.Add(Method);
		hash.Add(Address, StringComparer.Ordinal);
		foreach (var header in Headers)
		{
			hash.Add(header);
		}
		hash.Add(Body);
		hash.Add(Auth);
		foreach (var each in Ignored)
		{
			hash.Add(each, StringComparer.Ordinal);
		}
		return hash.ToHashCode();
	}
}
