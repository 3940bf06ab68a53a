using System.Globalization;

using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Sending;

/// <summary>
/// The declared vocabulary of the domain errors of sending a request (see
/// <see cref="Error.Code"/>). It is what the client presents: style, language and
/// actions are the client's concern. The constructed errors carry an English message
/// and their subjects; the constants name the codes.
/// </summary>
public static class SendingErrors
{
    /// <summary>The field an address error concerns.</summary>
    public const string AddressField = "url";

    /// <summary>
    /// The codes, not the messages, identify each error. Every constant here is distinct, so
    /// Error.Code alone tells the errors apart.
    /// </summary>
    public const string AddressRequiredCode = "renromex.sending.address_required";
    public const string UnsupportedSchemeCode = "renromex.sending.unsupported_scheme";
    public const string InvalidAddressCode = "renromex.sending.invalid_address";
    public const string UnresolvedVariableCode = "renromex.sending.unresolved_variable";

    /// <summary>The code of the error of a path parameter (<c>:id</c>) that holds no value.</summary>
    public const string EmptyPathParameterCode = "renromex.sending.empty_path_parameter";

    /// <summary>The code of the error of a GraphQL request whose <c>variables</c> text is not JSON.</summary>
    public const string InvalidGraphQlVariablesCode = "renromex.sending.invalid_graphql_variables";

    /// <summary>
    /// Builds the error of a GraphQL request's <c>variables</c> text that is not JSON,
    /// subjects <paramref name="line"/> and <paramref name="column"/> (the position the
    /// reader gave up at). The message is English, the client disposes of the rest.
    /// </summary>
    public static Error InvalidGraphQlVariables(int line, int column) => new()
    {
        Code = InvalidGraphQlVariablesCode,
        Message = $"The variables of the query of GraphQL are not JSON (line {line}, column {column}).",
        Subjects = [line.ToString(CultureInfo.InvariantCulture), column.ToString(CultureInfo.InvariantCulture)]
    };

    /// <summary>
    /// Builds the error naming the path parameter that holds no value, subject
    /// <paramref name="name"/> (the name of the <c>:name</c> segment, without the
    /// colon). The message is English, the client disposes of the rest.
    /// </summary>
    public static Error EmptyPathParameter(string name)
    {
        // A null name throws before any error is built. An empty name is accepted and reads as
        // "':'" in the message.
        ArgumentNullException.ThrowIfNull(name);
        return new()
        {
            Code = EmptyPathParameterCode,
            Message = $"The parameter ':{name}' of the path has no value.",
            Subjects = [name]
        };
    }

    /// <summary>
    /// Builds the error naming the placeholders of a send that the variables in use
    /// left unresolved; its subjects are the names as given. The message is English,
    /// the client disposes of the rest.
    /// </summary>
    public static Error UnresolvedVariable(IEnumerable<string> names)
    {
        // A null sequence throws. An empty one is accepted and yields an error with no subjects.
        ArgumentNullException.ThrowIfNull(names);
        // The names are enumerated only once, so the message and the subjects show the same names,
        // duplicates and order as given, even when the sequence is lazy.
        IReadOnlyList<string> subjects = [.. names];
        return new()
        {
            Code = UnresolvedVariableCode,
            Message = "No variable of the environment in use is named "
                      + string.Join(", ", subjects.Select(static name => $"'{name}'")) + ".",
            Subjects = subjects
        };
    }

    /// <summary>
    /// Builds the error --- subject <see cref="AddressField"/> --- of a request of
    /// which no address was given.
    /// </summary>
    public static Error AddressRequired() => Address(AddressRequiredCode, "The address of a request sent is required.");

    /// <summary>Builds the error --- subject <see cref="AddressField"/> --- of an address with no scheme of http or https.</summary>
    public static Error UnsupportedScheme() => Address(UnsupportedSchemeCode, "A request is sent over http or https only.");

    /// <summary>Builds the error --- subject <see cref="AddressField"/> --- of an address that forms no absolute address.</summary>
    public static Error InvalidAddress() => Address(InvalidAddressCode, "The address forms no absolute address.");

    /// <summary>
    /// Every address error has AddressField as its only subject, so the three differ by code and
    /// message alone.
    /// </summary>
    private static Error Address(string code, string message) => new()
    {
        Code = code,
        Message = message,
        Subjects = [AddressField]
    };
}
