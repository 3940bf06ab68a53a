using SylaZa.Application.Cookies;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Cookies;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;
using SylaZa.Domain.Sending;
using SylaZa.Domain.Transfer;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;
using System.Globalization;
using CollectionContentRepository = SylaZa.Application.Requests.ICollectionContentRepository;
using GlobalVariablesRepository = SylaZa.Application.Environments.IGlobalVariablesRepository;

namespace SylaZa.Application.Sending;

/// <summary>
/// Puts together what goes on the wire: a request as it is written, with what
/// it inherits from its collection, and the variables it names.
/// </summary>
internal sealed class OutgoingAssembly
{
	/// <summary>The header that names a body's media type.</summary>
	private const string ContentType = "Content-Type";

	private readonly IMachineFiles _files;

	private readonly SavedProjectSecrets _secrets;

	private readonly CollectionContentRepository _contents;

	private readonly GlobalVariablesRepository _globals;

	private readonly ISecretStore _store;

	private readonly TimeProvider _clock;

	private readonly Random _random;

	private readonly IFakeData _fakeData;

	private readonly IAwsCredentials _aws;

	private readonly OAuthTokenKeeper _keeper;

	private readonly IOAuthTokens _tokens;

	private readonly RequestTokenSlots _slots;

	private readonly CookieJars _cookies;

	public OutgoingAssembly(
		IMachineFiles files,
		SavedProjectSecrets secrets,
		CollectionContentRepository contents,
		GlobalVariablesRepository globals,
		ISecretStore store,
		TimeProvider clock,
		Random random,
		IFakeData fakeData,
		IAwsCredentials aws,
		OAuthTokenKeeper keeper,
		IOAuthTokens tokens,
		RequestTokenSlots slots,
		CookieJars cookies)
	{
		ArgumentNullException.ThrowIfNull(files);
		ArgumentNullException.ThrowIfNull(secrets);
		ArgumentNullException.ThrowIfNull(contents);
		ArgumentNullException.ThrowIfNull(globals);
		ArgumentNullException.ThrowIfNull(store);
		ArgumentNullException.ThrowIfNull(clock);
		ArgumentNullException.ThrowIfNull(random);
		ArgumentNullException.ThrowIfNull(fakeData);
		ArgumentNullException.ThrowIfNull(aws);
		ArgumentNullException.ThrowIfNull(keeper);
		ArgumentNullException.ThrowIfNull(tokens);
		ArgumentNullException.ThrowIfNull(slots);
		ArgumentNullException.ThrowIfNull(cookies);

		_files = files;
		_secrets = secrets;
		_contents = contents;
		_globals = globals;
		_store = store;
		_clock = clock;
		_random = random;
		_fakeData = fakeData;
		_aws = aws;
		_keeper = keeper;
		_tokens = tokens;
		_slots = slots;
		_cookies = cookies;
	}

	/// <summary>
	/// Turns a request as it is written into what is sent. Its names come from
	/// the environments, the globals and the iteration's row; an unresolved
	/// name stops the send. A request outside a collection has nowhere to
	/// inherit from, and sends what is written.
	/// </summary>
	/// <param name="markSecrets">Marks each secret, for a request that is
	/// only shown.</param>
	public async Task<AssembledRequest> AssembleAsync(
		RequestDraft given,
		Guid? collectionId,
		Guid? requestId,
		bool markSecrets,
		Func<RequestDraft, CancellationToken, Task<(RequestDraft Draft, SendAnswer? Answer)>>? beforeTheAuth,
		Func<string, string?>? scriptedValue,
		IterationRow? iterationData,
		SendReadings? readings,
		CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(given);
		var mask = new SecretMask();
		if (!MethodTranslation.TryToDomain(given.Method, out var method, out var methodRefusal))
		{
			return refusal(SendAnswer.MethodRefused());
		}

		var contents = readings?.Contents ?? _contents;
		var secrets = readings?.Secrets ?? _secrets;
		var store = readings?.Store ?? _store;
		var content = collectionId is { } idOfCollection
			? (await contents.ReadAsync(new SavedProjectId(idOfCollection), cancellationToken).ConfigureAwait(false)).Content
			: null;
		var variables = (await VariablesOfAsync(content, requestId, secrets, store, cancellationToken).ConfigureAwait(false)).Under(iterationData);

		// An "Inherit from …" auth takes on its ancestor's. A request outside
		// a collection has no ancestor, and sends without one.
		var (authored, inheritedFrom) = WithTheAuthInherited(given, content, requestId);
		var inherited = WithTheHeadersInherited(authored, content, requestId);
		var names = DraftSubstitution.NamesIn(inherited);
		var values = await variables.ValuesAsync(names, cancellationToken).ConfigureAwait(false);
		if (values is null)
		{
			return refusal(SendAnswer.Unresolved(variables.SecretsRefused(names)));
		}

		var substitution = VariableSubstitution.Over(values, _clock, _random, FakeValueOf);
		var composed = DraftSubstitution.Apply(substitution, inherited);

		// A script may still supply the value of a name that nothing resolved,
		// and the substitution runs again to use it.
		var scripted = beforeTheAuth is not null && scriptedValue is not null;
		// With both script callbacks given, an unresolved name is not yet a refusal: the script
		// can still supply it, and the checks after the script run decide.
		if (substitution.Unresolved.Count > 0 && !scripted)
		{
			return refusal(SendAnswer.Unresolved(variables.Unresolved(substitution.Unresolved)));
		}

		if (beforeTheAuth is not null)
		{
			var (scriptedDraft, refused) = await beforeTheAuth(composed, cancellationToken).ConfigureAwait(false);
			if (refused is not null)
			{
				return refusal(refused);
			}

			if (scriptedValue is not null)
			{
				// Null here means the script supplied nothing new, so the first substitution
				// stands and any name it left unresolved stops the send.
				var revalued = Revalued(names, values, substitution.Unresolved, scriptedValue);
				if (revalued is not null)
				{
					var redone = VariableSubstitution.Over(revalued, _clock, _random, FakeValueOf);
					var again = DraftSubstitution.Apply(redone, inherited);
					// The redone draft is computed before this check but used only when every name
					// resolved.
					if (redone.Unresolved.Count > 0)
					{
						return refusal(SendAnswer.Unresolved(variables.Unresolved(redone.Unresolved)));
					}

					scriptedDraft = Rebased(scriptedDraft, composed, again);
					values = revalued;
				}
				else if (substitution.Unresolved.Count > 0)
				{
					return refusal(SendAnswer.Unresolved(variables.Unresolved(substitution.Unresolved)));
				}
			}

			composed = scriptedDraft;
			// The script may have changed the method, so it is checked again.
			if (!MethodTranslation.TryToDomain(composed.Method, out method, out methodRefusal))
			{
				return refusal(SendAnswer.MethodRefused());
			}
		}

		var written = composed.Auth;
		// For a request that is only shown, each secret value is marked where
		// it lands.
		if (markSecrets && values.Any(variable => variable.Secret && variable.Value.Length > 0))
		{
			var maskedSubstitution = VariableSubstitution.Over(
				values.Select(variable => variable.Secret
					? variable with { Value = mask.Mark(variable.Value) }
					: variable),
				_clock,
				_random,
				FakeValueOf);
			written = DraftSubstitution.ApplyToAuth(maskedSubstitution, inherited.Auth);
			// The auth keeps its unmarked values here because the sending and signing steps below
			// need the real secrets; the marked auth lives in written.
			var maskedDraft = DraftSubstitution.Apply(maskedSubstitution, inherited) with { Auth = composed.Auth };
			// Marking a secret can turn GraphQL variables that parsed into text that does not.
			// When the unmarked body already fails, it is kept as it is so the later check reports
			// its real position.
			if (BodyTranslation.ToDomain(composed.Body).VariablesError is not null)
			{
				maskedDraft = maskedDraft with { Body = composed.Body };
			}
			else if (BodyTranslation.ToDomain(maskedDraft.Body).VariablesError is not null)
			{
				// A second try marks secrets as numbers so that JSON values in number position
				// still parse. If that fails too, the unmarked body's variables are marked as a
				// whole.
				var maskedDigits = DraftSubstitution.Apply(substitutionOf(v => mask.MarkAsNumber(v)), inherited).Body;
				maskedDraft = maskedDraft with
				{
					Body = BodyTranslation.ToDomain(maskedDigits).VariablesError is null
						? maskedDigits
						: composed.Body with { GraphQlVariables = mask.MarkAsNumber(composed.Body.GraphQlVariables) },
				};
			}

			composed = maskedDraft;
		}

		if (!PathSubstitution.TryFill(composed.Url, PathValueTranslation.ToDomain(composed.PathValues), out var address, out var templateRefusal))
		{
			return refusal(SendAnswer.PathParameterRefused(templateRefusal!.Subjects.First()));
		}

		if (!RequestAddress.TryParse(address, out var target, out var addressRefusal))
		{
			// Only these two codes get their own reasons; any other address error is reported as a
			// bad shape.
			var reason = addressRefusal!.Code switch
			{
				"renromex.sending.address_required" => AddressRefusal.Required,
				"renromex.sending.unsupported_scheme" => AddressRefusal.UnsupportedScheme,
				_ => AddressRefusal.Invalid,
			};
			return refusal(SendAnswer.Refused(reason));
		}

		var header = composed.Headers.FirstOrDefault(header => !IsSendable(header));
		if (header is not null)
		{
			return refusal(SendAnswer.HeaderRefused(header.Name));
		}

		var body = BodyTranslation.ToDomain(composed.Body);

		if (body.TooLarge)
		{
			return refusal(SendAnswer.BodyRefused());
		}

		// A GraphQL "Variables" field that is not valid JSON stops the send at
		// its line and column.
		if (body.VariablesError is { } graphQlVariablesError)
		{
			// The error carries its line and then its column as invariant digit strings, so index
			// 0 is the line and 1 the column.
			var position = graphQlVariablesError.Subjects
				.Select(digits => int.Parse(digits, CultureInfo.InvariantCulture))
				.ToList();
			return refusal(SendAnswer.GraphQlVariablesRefused(new JsonPosition { Line = position[0], Column = position[1] }));
		}

		var (files, sizesRefusal) = await FileSizesAsync(body, cancellationToken).ConfigureAwait(false);
		if (sizesRefusal is not null)
		{
			return refusal(sizesRefusal);
		}

		var auth = composed.Auth;
		if (auth.Type is AuthType.Basic && !RequestAuth.IsValidUser(auth.User))
		{
			return refusal(SendAnswer.BasicUserRefused());
		}

		// An API key with an empty name is not placed anywhere.
		var settled = (auth.Type is AuthType.ApiKey && auth.KeyName.Length > 0)
			? AuthTranslation.ToDomain(auth.KeyLocation)
			: (ApiKeyPlacement?)null;
		if (settled == ApiKeyPlacement.Header
			&& !HeaderName.TryParse(auth.KeyName, out _, out _))
		{
			return refusal(SendAnswer.ApiKeyNameRefused());
		}

		// A secret the editor did not read is read from the store.
		if (auth.SecretUnread && SecretNameOf(collectionId, requestId, inheritedFrom) is { } name)
		{
			// collectionId cannot be null here, since SecretNameOf returns null without one.
			var (held, stored) = await SecretAccess.ReadAsync(secrets, new SavedProjectId(collectionId!.Value), name, cancellationToken).ConfigureAwait(false);
			if (!held)
			{
				return refusal(SendAnswer.SecretStoreRefused());
			}

			// One JSON object holds AWS's secret key and session token, another
			// the OAuth 2.0 client secret and password: unpack it, and the same
			// substitution runs over each of its strings.
			var (plain, layout) = auth.Type switch
			{
				AuthType.AwsSignature => AwsSignatureSecrets.Read(stored),
				AuthType.OAuth2 => OAuth2Secrets.Read(stored),
				_ => (stored, string.Empty),
			};
			var parts = new List<string>();
			foreach (var part in new[] { plain, layout })
			{
				var names2 = VariableSubstitution.NamesIn(part);
				var variable = await variables.ValuesAsync(names2, cancellationToken).ConfigureAwait(false);
				if (variable is null)
				{
					return refusal(SendAnswer.Unresolved(variables.SecretsRefused(names2)));
				}

				var swapped = VariableSubstitution.Over(variable, _clock, _random, FakeValueOf);
				// The replaced text is added before the unresolved check, but it is never used
				// when that check refuses.
				parts.Add(swapped.Replace(part));
				if (swapped.Unresolved.Count > 0)
				{
					return refusal(SendAnswer.Unresolved(variables.Unresolved(swapped.Unresolved)));
				}
			}

			auth = auth.Type switch
			{
				AuthType.Bearer => auth with { Token = parts[0] },
				AuthType.ApiKey => auth with { KeyValue = parts[0] },
				AuthType.AwsSignature => auth with { AwsSecretKey = parts[0], AwsSessionToken = parts[1] },
				AuthType.OAuth2 => auth with { OAuthClientSecret = parts[0], OAuthPassword = parts[1] },
				_ => auth with { Password = parts[0] },
			};
		}

		var secret = auth.Secret;
		// The headers as they are sent, without the computed ones.
		var sent = Sent(composed.Headers);

		HttpHeader? header2 = null;
		var authorization = string.Empty;
		if (auth.Type is AuthType.OAuth2
			&& !sent.Any(header => Authorization.IsAuthorization(header.Name)))
		{
			var slot = SlotOf(collectionId, requestId, inheritedFrom);
			var (token, refusal2) = await OAuthTokenOfAsync(slot, auth, cancellationToken).ConfigureAwait(false);
			if (refusal2 is not null)
			{
				return refusal(refusal2);
			}

			header2 = Authorization.OfOAuth2(written.OAuthPrefix, masked(token!));
			// The real token is kept apart from the possibly marked header value so that it can be
			// listed among the secrets.
			authorization = token!;
		}

		AwsSigning? signing = null;
		if (auth.Type is AuthType.AwsSignature
			&& !sent.Any(header => Authorization.IsAuthorization(header.Name)))
		{
			var (resolved, refusal2) = await SigningOfAsync(auth, cancellationToken).ConfigureAwait(false);
			if (refusal2 is not null)
			{
				return refusal(refusal2);
			}

			// A setting that came out of a secret keeps its marked form, and
			// the keys are marked.
			signing = resolved! with
			{
				AccessKeyId = AsMarked(resolved!.AccessKeyId, auth.AwsAccessKeyId, written.AwsAccessKeyId),
				Region = AsMarked(resolved.Region, auth.AwsRegion, written.AwsRegion),
				Service = AsMarked(resolved.Service, auth.AwsService, written.AwsService),
				SecretKey = masked(resolved.SecretKey),
				SessionToken = resolved.SessionToken is null ? null : masked(resolved.SessionToken),
			};
		}

		if (signing is not null)
		{
			// Headers the signer works out itself are dropped so the signed request does not carry
			// two copies.
			sent.RemoveAll(header => AwsSigV4Signer.IsWorkedOut(header.Name));
		}
		// A body that computes its own type drops the caller's; an implied
		// type is added only where the caller set none.
		if (body.ComputesContentType)
		{
			sent.RemoveAll(header => IsContentType(header.Name));
		}
		if (body.ImpliedContentType is { } implied
			&& !sent.Any(header => IsContentType(header.Name)))
		{
			sent.Add(new HttpHeader(ContentType, implied));
		}

		// The collection's cookie jar, sent only when it is enabled.
		var jar = collectionId is { } idOfJar
			? await _cookies.ReadAsync(new SavedProjectId(idOfJar), cancellationToken).ConfigureAwait(false)
			: null;

		var kind = AuthTranslation.ToDomain(auth.Type);
		// An explicit Authorization header turns off the challenge credential and the Basic
		// credential below.
		var challenged = sent.Any(header => Authorization.IsAuthorization(header.Name));
		var outgoing = new OutgoingRequest
		{
			Method = method,
			Address = settled == ApiKeyPlacement.Query
				? target.WithQueryParameter(written.KeyName, markSecrets ? mask.MarkInQuery(secret, Uri.EscapeDataString(secret)) : secret)
				: target,
			Headers = settled == ApiKeyPlacement.Header
				? ApiKey.Over(sent, new HttpHeader(written.KeyName, masked(secret)))
				: Authorization.Over(sent, header2 ?? Authorization.Of(kind, written.User, masked(secret))),
			Body = body,
			Files = files,
			Challenge = challenged ? null : ChallengeCredential.Of(kind, written.User, masked(secret), written.Domain),
			Signing = signing,
			Cookies = jar is { Enabled: true } ? jar : null,
		};
		var request = AssembledRequest.Of(outgoing, composed) with
		{
			Basic = kind is not RequestAuthKind.Basic || challenged
				? null
				: new CurlCredential { User = written.User, Password = masked(secret) },
			Mask = mask,
		};

		return request with
		{
			// The secret variables' values, the auth's secret and the OAuth
			// 2.0 token.
			Secrets =
			[
				..values.Where(variable => variable.Secret).Select(variable => variable.Value),
				secret,
				authorization,
			],
		};

		// Every refusal carries the request as it was given, not any draft built from it.
		AssembledRequest refusal(SendAnswer answer)
			=> AssembledRequest.Refusal(answer, given);

		string masked(string secret)
			=> markSecrets ? mask.Mark(secret) : secret;

		VariableSubstitution substitutionOf(Func<string, string> mark)
			=> VariableSubstitution.Over(
				values.Select(variable => variable.Secret
					? variable with { Value = mark(variable.Value) }
					: variable),
				_clock,
				_random,
				FakeValueOf);
	}

	/// <summary>
	/// Merges the script's values over the resolved ones for the names the request uses, or returns
	/// null when the script changed none.
	/// </summary>
	private static IReadOnlyList<Variable>? Revalued(
		IReadOnlyList<string> named,
		IReadOnlyList<Variable> values,
		IReadOnlyList<string> unresolved,
		Func<string, string?> scriptedValue)
	{
		var changed = false;
		var revalued = new List<Variable>();
		// Names starting with '$' are left to the substitution's own generators, and a script
		// cannot override them.
		foreach (var name in named.Where(name => !name.StartsWith('$')))
		{
			var variable = values.FirstOrDefault(variable => string.Equals(variable.Name, name, StringComparison.Ordinal));
			var value = scriptedValue(name);
			// A change is a script value for a name that was not resolved, or one that differs by
			// ordinal comparison from the resolved value.
			changed |= value is not null && (variable is null || !string.Equals(variable.Value, value, StringComparison.Ordinal));
			if (value is not null)
			{
				// A script value keeps the secret flag of the variable it replaces, so masking and
				// the Secrets list still cover it.
				revalued.Add(new Variable { Name = name, Value = value, Secret = variable?.Secret ?? false });
			}
			else if (variable is not null)
			{
				revalued.Add(variable);
			}
		}

		// A script value for a name nothing resolved also counts as a change.
		changed |= unresolved.Any(name => scriptedValue(name) is not null);
		if (!changed)
		{
			// Null means nothing changed, so the caller keeps its first substitution.
			return null;
		}

		return
		[
			..revalued,
			..values.Where(variable => !revalued.Any(each => string.Equals(each.Name, variable.Name, StringComparison.Ordinal))),
		];
	}

	/// <summary>
	/// Carries the script's edits onto a draft substituted again with its values. A URL, header
	/// list or body the script left untouched takes the new substitution; one it changed keeps the
	/// script's version.
	/// </summary>
	private static RequestDraft Rebased(RequestDraft scripted, RequestDraft read, RequestDraft fresh)
	{
		var readHeaders = read.Headers.Where(header => header.Enabled && header.Name.Length > 0).ToList();
		var scriptedHeaders = fresh.Headers.Where(header => header.Enabled && header.Name.Length > 0).ToList();
		var taken = new bool[readHeaders.Count];
		var headers = new List<RequestRow>();
		foreach (var header in scripted.Headers)
		{
			// Each read header is matched at most once, by name and value and only while the
			// scripted row is enabled, so two identical rows pair with two distinct rows. A match
			// is replaced by the re-substituted row at the same index, since fresh was built from
			// the same input as read.
			var index = Enumerable.Range(0, readHeaders.Count).FirstOrDefault(index => !taken[index] && readHeaders[index].Name == header.Name && readHeaders[index].Value == header.Value && header.Enabled, -1);
			// An index past the re-substituted list keeps the scripted row as the script left it.
			if (index >= 0 && index < scriptedHeaders.Count)
			{
				taken[index] = true;
				headers.Add(scriptedHeaders[index] with { Enabled = true });
			}
			else
			{
				headers.Add(header);
			}
		}

		return fresh with
		{
			Method = scripted.Method,
			Url = string.Equals(scripted.Url, read.Url, StringComparison.Ordinal) ? fresh.Url : scripted.Url,
			Headers = ReferenceEquals(scripted.Headers, read.Headers) ? fresh.Headers : headers,
			Body = ReferenceEquals(scripted.Body, read.Body) ? fresh.Body : scripted.Body,
		};
	}

	/// <summary>
	/// When the resolved setting equals the written one and marking changed its text, the marked
	/// text is used, so a secret inside the setting shows as marked. With markSecrets off, written
	/// and marked are equal and the resolved value is returned.
	/// </summary>
	private static string AsMarked(string resolved, string written, string marked)
		=> string.Equals(resolved, written.Trim(), StringComparison.Ordinal) && !string.Equals(written.Trim(), marked.Trim(), StringComparison.Ordinal)
			? marked.Trim()
			: resolved;

	/// <summary>
	/// The request's OAuth 2.0 token, from the slot it is kept in. One that is
	/// good a bit further ahead than <see cref="OAuthTokenKeeper.RenewalMargin"/>
	/// is sent as it is; one past it is renewed first (RFC 6749, §6), and the
	/// renewed token is kept. A renewed token that cannot be kept is still
	/// sent.
	/// </summary>
	private async Task<(string? Token, SendAnswer? Refusal)> OAuthTokenOfAsync(
		OAuthTokenSlot? slot,
		AuthDraft auth,
		CancellationToken cancellationToken)
	{
		// Without a slot, which means outside a collection, OAuth 2.0 reads as not signed in.
		if (slot is null)
		{
			return (null, SendAnswer.OAuthTokenRefused(
				OAuthTokenRefusalReason.Missing,
				null,
				null));
		}

		OAuthToken? token;
		try
		{
			token = await _keeper.KeptAsync(slot, cancellationToken).ConfigureAwait(false);
		}
		catch (Exception exception) when (exception is not OperationCanceledException)
		{
			return (null, SendAnswer.OAuthTokenRefused(
				OAuthTokenRefusalReason.TokenUnread,
				null,
				null));
		}

		if (token is null)
		{
			return (null, SendAnswer.OAuthTokenRefused(
				OAuthTokenRefusalReason.Missing,
				null,
				null));
		}

		var now = _clock.GetUtcNow();
		// A token with nothing saved to renew it with is sent while there is
		// time to send it.
		if (token.RefreshToken is null)
		{
			// A zero margin sends the token up to its expiry, since without a refresh token a
			// margin would only refuse it earlier.
			return token.IsGoodAt(now, TimeSpan.Zero)
				? (token.AccessToken, null)
				: (null, SendAnswer.OAuthTokenRefused(
					OAuthTokenRefusalReason.Expired,
					null,
					null));
		}

		if (token.IsGoodAt(now, OAuthTokenKeeper.RenewalMargin))
		{
			return (token.AccessToken, null);
		}

		// Renewal can spend client and user passwords at the IdP.  Resolve the
		// settings only after the cheap stored-token checks above.
		if (!OAuthClientSettings.TryCreate(auth.OAuth, out var settings, out _))
		{
			return (null, SendAnswer.OAuthTokenRefused(
				OAuthTokenRefusalReason.ClientInvalid,
				null,
				null));
		}

		var secrets = new OAuthSecrets
		{
			ClientSecret = auth.OAuthClientSecret.Length > 0 ? auth.OAuthClientSecret : null,
			Password = auth.OAuthPassword.Length > 0 ? auth.OAuthPassword : null,
		};
		var outcome = await _tokens
			.RefreshAsync(settings!, secrets, token, cancellationToken)
			.ConfigureAwait(false);
		if (outcome.Token is { } renewed)
		{
			try
			{
				// A renewed token that cannot be kept is still sent.
				await _keeper.KeepAsync(slot, renewed, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception exception) when (exception is not OperationCanceledException)
			{
			}

			return (renewed.AccessToken, null);
		}

		// The refusal says why the send stopped, with the IdP's own words for
		// a refusal it gave as an error.
		var failure = outcome.Failure!;
		return (null, SendAnswer.OAuthTokenRefused(
			failure.Refusal == OAuthRefusal.Refused
				? OAuthTokenRefusalReason.RenewalRefused
				: OAuthTokenRefusalReason.RenewalUnreachable,
			failure.Error,
			failure.Description));
	}

	/// <summary>
	/// The signing credentials for an AWS Signature auth, resolved per send
	/// from the source its settings name. A blank Service name is refused.
	/// </summary>
	private async Task<(AwsSigning? Signing, SendAnswer? Refusal)> SigningOfAsync(AuthDraft auth, CancellationToken cancellationToken)
	{
		var settings = auth.AwsSettings;
		if (!Jalronor.Sdk.Desktop.Credentials.AwsCredentialSettings.TryCreate(
			settings.Source,
			settings.Profile,
			settings.AccessKeyId,
			settings.Region,
			out var source,
			out var sourceRefusals))
		{
			// Only the first refusal is reported; a reason not listed counts as a bad region.
			var reason = sourceRefusals[0].Reason switch
			{
				Jalronor.Sdk.Desktop.Credentials.AwsCredentialRefusalReason.BadFileName => AwsRefusalReason.ProfileRequired,
				Jalronor.Sdk.Desktop.Credentials.AwsCredentialRefusalReason.BadName => AwsRefusalReason.AccessKeyIdRequired,
				_ => AwsRefusalReason.RegionInvalid,
			};
			return (null, SendAnswer.AwsSigningRefused(reason, null));
		}

		if (string.IsNullOrWhiteSpace(auth.AwsService))
		{
			return (null, SendAnswer.AwsSigningRefused(AwsRefusalReason.ServiceRequired, null));
		}

		var resolution = await _aws.ResolveAsync(
			source!,
			auth.AwsSecretKey,
			auth.AwsSessionToken,
			cancellationToken)
			.ConfigureAwait(false);
		if (resolution.Refusal is { } reasonRefused)
		{
			return (null, SendAnswer.AwsSigningRefused(reasonRefused, resolution.Detail));
		}

		var signing = new AwsSigning
		{
			AccessKeyId = resolution.AccessKeyId!,
			SecretKey = resolution.SecretKey!,
			SessionToken = resolution.SessionToken,
			Region = resolution.Region!,
			Service = auth.AwsService.Trim(),
			SignBody = auth.AwsSignBody,
		};
		return (signing, null);
	}

	/// <summary>
	/// The size on disk of each of the body's files. A blank path, or a file
	/// that cannot be read at its path, refuses the send.
	/// </summary>
	private async Task<(Dictionary<string, long> Sizes, SendAnswer? Refusal)> FileSizesAsync(RequestBody body, CancellationToken cancellationToken)
	{
		// Ordinal keys make paths differing only in case count as separate files.
		var sizes = new Dictionary<string, long>(StringComparer.Ordinal);
		foreach (var path in body.Files)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				// A blank path is reported as missing without a disk read, and so is a null path.
				return (sizes, SendAnswer.FileRefused(path, FileRefusalReason.NotFound));
			}

			var read = await _files.InfoAsync(path, cancellationToken).ConfigureAwait(false);
			if (read.Refusal is { } bad)
			{
				return (sizes, SendAnswer.FileRefused(path, Reason(bad)));
			}

			// The same path listed twice is read twice, and its one entry is overwritten with the
			// same size.
			sizes[path] = read.Content!.Length;
		}

		return (sizes, null);
	}

	internal static FileRefusalReason Reason(MachineFileRefusal refusal)
		=> refusal switch
		{
			MachineFileRefusal.Missing => FileRefusalReason.NotFound,
			MachineFileRefusal.NotAFile => FileRefusalReason.NotAFile,
			_ => FileRefusalReason.TooLarge,
		};

	private async Task<EnvironmentVariables> VariablesOfAsync(
		CollectionContent? content,
		Guid? request,
		SavedProjectSecrets secrets,
		ISecretStore store,
		CancellationToken cancellationToken)
	{
		var document = await _globals.ReadAsync(cancellationToken).ConfigureAwait(false);
		var globals = document.Globals;
		return content is null
			? EnvironmentVariables.None().Over(globals, store)
			: EnvironmentVariables.Of(secrets, content, request).Over(globals, store);
	}

	/// <summary>
	/// An "Inherit from …" authentication, worked out against the saved
	/// content from the request's folder up. A request outside a collection
	/// has no ancestor, and sends no authentication.
	/// </summary>
	private static (RequestDraft Draft, InheritedAuth? InheritedFrom) WithTheAuthInherited(
		RequestDraft draft,
		CollectionContent? content,
		Guid? request)
	{
		if (draft.Auth.Type is not AuthType.Inherit)
		{
			return (draft, null);
		}

		if (content is null)
		{
			// Inherit outside a collection becomes no authentication rather than staying a type
			// nothing can resolve.
			return (draft with { Auth = AuthDraft.None }, null);
		}

		// A request id not in the collection gives a null folder, so inheritance starts from the
		// collection root.
		var folder = content.Requests.FirstOrDefault(each => each.Id.Value == request)?.Folder;
		var inherited = AuthInheritance.Of(content, folder);

		return (
			draft with { Auth = AuthTranslation.ToContract(inherited.Auth, string.Empty, inherited.Auth.SecretKept) },
			inherited);
	}

	/// <summary>The name a send reads a secret back under: the scope the
	/// auth is inherited from, or else the request's own. Outside a
	/// collection there is none.</summary>
	private static string? SecretNameOf(Guid? collection, Guid? request, InheritedAuth? inheritedFrom)
		=> collection is null
			? null
			: inheritedFrom is not null
				? CollectionDetails.ScopeAuthSecretOf(inheritedFrom.Folder)
				: request is { } own
					? CollectionDetails.AuthSecretOf(new RequestId(own))
					: null;

	/// <summary>
	/// The slot a send's OAuth 2.0 token is kept in: the scope the auth is
	/// inherited from, or else the request's own. Outside a collection there
	/// is none.
	/// </summary>
	private OAuthTokenSlot? SlotOf(Guid? collection, Guid? request, InheritedAuth? inheritedFrom)
		=> collection is not { } id
			? null
			: inheritedFrom is not null
				? _slots.OfScope(id, inheritedFrom.Folder?.Value)
				: request is { } own
					? _slots.Of(id, own)
					: null;

	private static RequestDraft WithTheHeadersInherited(RequestDraft draft, CollectionContent? content, Guid? request)
	{
		if (content is null)
		{
			return draft;
		}

		var folder = content.Requests.FirstOrDefault(each => each.Id.Value == request)?.Folder;
		var inherited = HeaderInheritance.Of(content, folder);
		// With nothing to inherit, the draft comes back as the same instance.
		return inherited.Count is 0
			? draft
			: draft with
			{
				Headers = RowTranslation.ToContract(HeaderInheritance.Compose(
					inherited,
					RowTranslation.ToDomain(draft.Headers),
					RequestAuths.HeadersSentBy(draft.Auth))),
			};
	}

	/// <summary>
	/// Keeps enabled, named rows that are not computed headers; the computed ones are added later.
	/// </summary>
	private static List<HttpHeader> Sent(IEnumerable<RequestRow> rows)
		=> rows
			.Where(row => row.Enabled && row.Name.Length > 0 && !HeaderName.IsComputed(row.Name))
			.Select(row => new HttpHeader(row.Name, row.Value))
			.ToList();

	private static bool IsContentType(string name)
		=> string.Equals(name, ContentType, StringComparison.OrdinalIgnoreCase);

	private string FakeValueOf(string name)
		=> _fakeData.ValueOf(name, _random);

	/// <summary>
	/// A disabled row only needs a valid name. An enabled row with an empty name passes because it
	/// is skipped when sending.
	/// </summary>
	private static bool IsSendable(RequestRow row)
	{
		if (!row.Enabled)
		{
			return RequestTables.IsValidHeaderName(row.Name);
		}

		return string.IsNullOrEmpty(row.Name) || HeaderName.TryParse(row.Name, out _, out _);
	}
}
