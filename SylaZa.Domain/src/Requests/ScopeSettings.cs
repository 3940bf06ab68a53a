using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SylaZa.Domain.Environments;
using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Requests;

/// <summary>
/// The values one enclosing scope passes to the requests inside it.
/// Every part is OPTIONAL, and a scope may be empty: no variables, no
/// headers, authentication inherited, and both scripts empty.
/// <para>
/// No secret belongs to a scope: <see cref="Auth"/> may only POINT at one.
/// </para>
/// </summary>
public sealed record ScopeSettings
{
    /// <summary>Nothing set.</summary>
    public static ScopeSettings None { get; } = new();

    /// <summary>
    /// The variables the requests in this scope read and write.
    /// </summary>
    public IReadOnlyList<Variable> Variables
    {
        get;
        init;
    } = [];

    /// <summary>
    /// The headers this scope puts on every request under it.
    /// </summary>
    public IReadOnlyList<KeyValueEntry> Headers
    {
        get;
        init;
    } = [];

    /// <summary>
    /// How the requests in this scope authenticate. <see cref="RequestAuthKind.Inherit"/>
    /// (the default) leaves whatever outside this scope supplied alone;
    /// <see cref="RequestAuthKind.None"/> says nothing.
    /// </summary>
    public RequestAuth Auth
    {
        get;
        init;
    } = RequestAuth.Inherit;

    /// <summary>
    /// The script this scope runs before the requests inside it are sent.
    /// </summary>
    public string PreRequestScript
    {
        get;
        init;
    } = string.Empty;

    /// <summary>
    /// The script this scope runs after a response to a request inside it arrived.
    /// </summary>
    public string TestScript
    {
        get;
        init;
    } = string.Empty;

    /// <summary>True when <see cref="Auth"/> is neither none nor inherited.</summary>
    public bool HasAuthSecret =>
        Auth.Kind is not RequestAuthKind.None and not RequestAuthKind.Inherit;

    /// <summary>
    /// True when any of the <see cref="Variables"/> is secret.
    /// </summary>
    public bool HasSecrets
    {
        get
        {
            // Stops at the first secret variable; an empty list gives false.
            foreach (var variable in Variables)
            {
                if (variable.Secret)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>Refuses settings that could not be applied as written.</summary>
    /// <returns>
    /// <c>invalid_variable_name</c> or <c>variable_name_taken</c> for a variable,
    /// <c>invalid_header_name</c> for a name <see cref="HeaderName.IsWritable"/>
    /// refuses, <c>invalid_basic_user</c> for a Basic <see cref="RequestAuth.User"/>
    /// containing a colon (RFC 7617), <c>invalid_apikey_name</c> for an API key
    /// name the chosen <see cref="RequestAuth.KeyPlacement"/> cannot write,
    /// <c>script_too_large</c> for a script past the bound, else <c>null</c>.
    /// </returns>
    public Error? Refusal()
    {
        // Ordinal, so names differing only in case count as two distinct variables and are not
        // refused as taken.
        var names = new HashSet<string>(System.StringComparer.Ordinal);
        foreach (var variable in Variables)
        {
            // Validity is checked before uniqueness, so a repeated invalid name is reported as
            // invalid rather than taken.
            if (!Environments.Variable.IsValidName(variable.Name))
            {
                return RequestErrors.InvalidVariableName(variable.Name);
            }

            // The first repeat is refused, naming the later of the two entries; earlier entries
            // have already passed the name check.
            if (!names.Add(variable.Name))
            {
                return RequestErrors.VariableNameTaken(variable.Name);
            }
        }

        // An empty header name is skipped here and never refused; only a non-empty name
        // HeaderName.IsWritable rejects is reported, and only the first such header.
        var misnamed = Headers.FirstOrDefault(header =>
            header.Name.Length > 0 && !HeaderName.IsWritable(header.Name));

        if (misnamed is not null)
        {
            return RequestErrors.InvalidHeaderName(misnamed.Name);
        }

        // RFC 7617 names the colon as the separator, so one inside the user would
        // split differently at send time.
        if (Auth.Kind is RequestAuthKind.Basic && !RequestAuth.IsValidUser(Auth.User))
        {
            return RequestErrors.InvalidBasicUser();
        }

        // A name the chosen place cannot write would reach the request unchanged.
        if (!RequestAuth.IsValidKeyName(Auth.KeyName, Auth.KeyPlacement))
        {
            return RequestErrors.InvalidApiKeyName(Auth.KeyName);
        }

        // Two sizes, UTF-8, each on its own.
        return Encoding.UTF8.GetByteCount(PreRequestScript) > ApiRequest.MaximumScriptBytes
            || Encoding.UTF8.GetByteCount(TestScript) > ApiRequest.MaximumScriptBytes
                ? RequestErrors.ScriptTooLarge()
                : null;
    }

    /// <summary>Compares the lists by their entries and the scripts ordinally.</summary>
    public bool Equals(ScopeSettings? other) =>
        other is not null
        && Variables.SequenceEqual(other.Variables)
        && Headers.SequenceEqual(other.Headers)
        && Auth == other.Auth
        && string.Equals(PreRequestScript, other.PreRequestScript, StringComparison.Ordinal)
        && string.Equals(TestScript, other.TestScript, StringComparison.Ordinal);

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Equals compares the lists entry by entry in order, so the hash adds each entry in the
        // same order to stay consistent with it.
        var hash = default(HashCode);

        foreach (var variable in Variables)
        {
            hash.Add(variable);
        }

        foreach (var header in Headers)
        {
            hash.Add(header);
        }

        // Auth is added as a whole because Equals compares it with ==.
        hash.Add(Auth);
        // Ordinal to match the ordinal script comparison in Equals; a culture comparer could hash
        // equal scripts differently.
        hash.Add(PreRequestScript, System.StringComparer.Ordinal);
        hash.Add(TestScript, System.StringComparer.Ordinal);
        return hash.ToHashCode();
    }
}
