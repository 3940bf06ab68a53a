/*
 * Holds the error codes, the field names and the factory methods for a folder, a request or a
 * collection that is refused. Each factory builds a new Error from one code constant and an
 * English message. Most also set Subjects to the one field at fault, so a caller can match on the
 * code and point at that field. The script, depth, into-itself and not-found errors set no
 * Subjects.
 */
using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Requests;

/// <summary>
/// The errors of the requests.
/// </summary>
public static class RequestErrors
{
    /// <summary>
    /// The field of the name of a folder and of a request.
    /// </summary>
    public const string NameField = "name";

    /// <summary>
    /// The field of the address of a request.
    /// </summary>
    public const string AddressField = "url";

    /// <summary>
    /// The field of the method of a request.
    /// </summary>
    public const string MethodField = "method";

    /// <summary>
    /// The field of the headers of a request.
    /// </summary>
    public const string HeadersField = "headers";

    /// <summary>
    /// The field of the body of a request.
    /// </summary>
    public const string BodyField = "body";

    /// <summary>
    /// The field of the authentication of a request.
    /// </summary>
    public const string AuthField = "auth";

    /// <summary>
    /// The field of the variables of a scope.
    /// </summary>
    public const string VariablesField = "variables";

    /// <summary>
    /// Each factory below returns exactly one of these codes, and no two factories share a code.
    /// </summary>
    public const string NameRequiredCode = "renromex.requests.name_required";
    public const string NameTooLongCode = "renromex.requests.name_too_long";
    public const string AddressTooLongCode = "renromex.requests.address_too_long";
    public const string InvalidMethodCode = "renromex.requests.invalid_method";
    public const string InvalidHeaderNameCode = "renromex.requests.invalid_header_name";
    public const string BodyTooLargeCode = "renromex.requests.body_too_large";
    public const string BodySchemaTooLargeCode = "renromex.requests.body_schema_too_large";
    public const string ScriptTooLargeCode = "renromex.requests.script_too_large";
    public const string InvalidBasicUserCode = "renromex.requests.invalid_basic_user";
    public const string InvalidApiKeyNameCode = "renromex.requests.invalid_api_key_name";
    public const string InvalidVariableNameCode = "renromex.requests.invalid_variable_name";
    public const string VariableNameTakenCode = "renromex.requests.variable_name_taken";
    public const string TooDeepCode = "renromex.requests.too_deep";
    public const string IntoItselfCode = "renromex.requests.into_itself";
    public const string NotFoundCode = "renromex.requests.not_found";

    public static Error NameRequired()
    {
        return Name(NameRequiredCode, "The name of a folder or of a request is required.");
    }

    /// <summary>
    /// The maximum is supplied by the caller and is only written into the message; nothing here
    /// checks a length.
    /// </summary>
    public static Error NameTooLong(int maximum)
    {
        return Name(NameTooLongCode, $"The name has at most {maximum} characters.");
    }

    /// <summary>
    /// As with NameTooLong, the caller's limit appears only in the text.
    /// </summary>
    public static Error AddressTooLong(int maximum)
    {
        return new Error
        {
            Code = AddressTooLongCode,
            Message = $"The address of a request has at most {maximum} characters.",
            Subjects = [AddressField]
        };
    }

    public static Error InvalidMethod()
    {
        return new Error
        {
            Code = InvalidMethodCode,
            Message = "The method of a request is a token of HTTP of 1 to 24 characters.",
            Subjects = [MethodField]
        };
    }

    /// <summary>
    /// The rejected name is put into the message unchanged, between single quotes.
    /// </summary>
    public static Error InvalidHeaderName(string name)
    {
        return new Error
        {
            Code = InvalidHeaderNameCode,
            Message = $"The name of a header is a token of HTTP, and '{name}' is not one.",
            Subjects = [HeadersField]
        };
    }

    /// <summary>
    /// Unlike the name and address limits, this byte limit is fixed in the text: 5242880 is 5 ×
    /// 1024 × 1024, and the schema and script limits below are 1048576 and 262144.
    /// </summary>
    public static Error BodyTooLarge()
    {
        return new Error
        {
            Code = BodyTooLargeCode,
            Message = "The text of the body of a request holds at most 5242880 bytes of UTF-8.",
            Subjects = [BodyField]
        };
    }

    public static Error BodySchemaTooLarge()
    {
        return new Error
        {
            Code = BodySchemaTooLargeCode,
            Message = "The JSON Schema of the body of a request holds at most 1048576 bytes of UTF-8.",
            Subjects = [BodyField]
        };
    }

    /// <summary>
    /// No field constant names scripts, and this error sets no Subjects.
    /// </summary>
    public static Error ScriptTooLarge()
    {
        return new Error
        {
            Code = ScriptTooLargeCode,
            Message = "A script of a request holds at most 262144 bytes of UTF-8."
        };
    }

    /// <summary>
    /// In basic authentication the user and the password are joined by a colon, so a colon inside
    /// the user could not be told apart from that separator.
    /// </summary>
    public static Error InvalidBasicUser()
    {
        return new Error
        {
            Code = InvalidBasicUserCode,
            Message = "The user of a basic authentication holds no colon.",
            Subjects = [AuthField]
        };
    }

    /// <summary>
    /// This points at the auth field, not the headers field, even though the key's name must be a
    /// header name.
    /// </summary>
    public static Error InvalidApiKeyName(string name)
    {
        return new Error
        {
            Code = InvalidApiKeyNameCode,
            Message = $"A key of the API sent in a header is named as a header, and '{name}' is not the name of one.",
            Subjects = [AuthField]
        };
    }

    /// <summary>
    /// The limit of 1 to 100 characters and the allowed characters are stated here only in the
    /// message text.
    /// </summary>
    public static Error InvalidVariableName(string name)
    {
        return new Error
        {
            Code = InvalidVariableNameCode,
            Message = $"The name of a variable has 1 to 100 letters, digits, '_', '-' and '.', and '{name}' is not one.",
            Subjects = [VariablesField]
        };
    }

    /// <summary>
    /// A clash counts only within one scope, and the clashing name is echoed in the message.
    /// </summary>
    public static Error VariableNameTaken(string name)
    {
        return new Error
        {
            Code = VariableNameTakenCode,
            Message = $"Another variable of the scope is named '{name}'.",
            Subjects = [VariablesField]
        };
    }

    /// <summary>
    /// The depth of 6 is fixed in the message rather than passed in.
    /// </summary>
    public static Error TooDeep()
    {
        return new Error
        {
            Code = TooDeepCode,
            Message = "A folder is nested at most 6 folders deep."
        };
    }

    public static Error IntoItself()
    {
        return new Error
        {
            Code = IntoItselfCode,
            Message = "A folder is moved or pasted into neither itself nor a folder it holds."
        };
    }

    /// <summary>
    /// One code serves a folder, a request and a collection alike, so the code alone does not say
    /// which was missing.
    /// </summary>
    public static Error NotFound()
    {
        return new Error
        {
            Code = NotFoundCode,
            Message = "The folder, the request or the collection is not kept."
        };
    }

    /// <summary>
    /// NameRequired and NameTooLong both build their errors here, so both set Subjects to the name
    /// field that folders and requests share.
    /// </summary>
    private static Error Name(string code, string message)
    {
        return new Error
        {
            Code = code,
            Message = message,
            Subjects = [NameField]
        };
    }
}
