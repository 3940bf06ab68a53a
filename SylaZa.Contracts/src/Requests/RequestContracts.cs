using System.Collections.Immutable;
using SylaZa.Contracts.Extraction;

namespace SylaZa.Contracts.Requests;

// The address cap, the length rule for a method, and the body bounds.
public static class RequestLimits
{
    public const int MethodMaximumLength = 24;
    public const int AddressMaximumLength = 8000;

    public const int BodyMaximumMegabytes = 5;
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes; a megabyte here is binary.
    /// </summary>
    public const int BodyMaximumBytes = BodyMaximumMegabytes * 1024 * 1024;

    public const int BodySchemaMaximumMegabytes = 1;
    /// <summary>
    /// 1 * 1024 * 1024 = 1,048,576 bytes.
    /// </summary>
    public const int BodySchemaMaximumBytes =
        BodySchemaMaximumMegabytes * 1024 * 1024;

    public const int ScriptMaximumKilobytes = 256;
    /// <summary>
    /// 256 * 1024 = 262,144 bytes.
    /// </summary>
    public const int ScriptMaximumBytes = ScriptMaximumKilobytes * 1024;
}

// One request's authentication, persisted with its config bag and edited by
// the request's auth panel.
public enum AuthType
{
    None = 0,
    Bearer = 1,
    Basic = 2,
    ApiKey = 3,
    Digest = 4,

    // Microsoft's NTLM / Negotiate.
    Ntlm = 5,

    // AWS Signature Version 4 for a SigV4 endpoint.
    AwsSignature = 6,

    // A bearer token obtained from an OAuth 2.0 authorisation server by a
    // flow of the request's own. The token is sent as
    // Authorization: Bearer.
    OAuth2 = 7,

    /// <summary>
    /// Persisted as its integer, so moving it beside None would change what stored requests mean.
    /// </summary>
    Inherit = 8,
}

// Where an API key is placed; persisted as the integer above.
public enum ApiKeyLocation
{
    Header = 0,
    Query = 1,
}

// How a request's body is held. The persisted integers are frozen.
public enum BodyType
{
    None = 0,
    Json = 1,
    Text = 2,
    Form = 3,
    Multipart = 4,
    Binary = 5,
    GraphQl = 6,
    Xml = 7,
}

/// <summary>
/// No explicit values: Invalid is 0 and TooLong 1 by declaration order, so inserting a member
/// before TooLong shifts it.
/// </summary>
public enum MethodRefusal
{
    Invalid,
    TooLong,
}

// Which request field a label describes.
public enum RequestLabel
{
    /// <summary>
    /// Path is 0 and Name is 1, by declaration order.
    /// </summary>
    Path,

    Name,
}

// Why an edit of a request or a tree item was refused.
public enum RequestRefusal
{
    NameRequired = 0,
    NameTooLong = 1,
    TooDeep = 2,
    NotFound = 3,
    AddressTooLong = 4,
    InvalidMethod = 5,
    InvalidHeaderName = 6,
    BodyTooLarge = 7,
    BodySchemaTooLarge = 8,
    ScriptTooLarge = 9,
    InvalidBasicUser = 10,
    InvalidApiKeyName = 11,
    SecretStoreRefused = 12,
    InvalidVariableName = 13,
    VariableNameTaken = 14,
    IntoItself = 15,

    // Appended; the numbers above stay as stored.
    Failed = 16,
    StoreUnavailable = 17,
}
