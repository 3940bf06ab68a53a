using System;

namespace SylaZa.Contracts.Sending;

// How a response body was classified; decides which panels and handling apply.
public enum ResponseBodyKind
{
    /// <summary>
    /// Zero, so an unset classification reads as Empty.
    /// </summary>
    Empty = 0,

    // Parsed as JSON.
    Json = 1,
    Text = 2,

    // Unrecognised content kinds are classified as opaque binary.
    Binary = 3,

    Xml = 4,

    Html = 5,

    Image = 6,
}

// Why a send failed. Values are persisted as integers.
public enum SendFailureReason
{
    HostNotFound = 0,
    ConnectionRefused = 1,
    TlsRejected = 2,
    TimedOut = 3,
    Cancelled = 4,
    Other = 5,

    /// <summary>
    /// Unnumbered members continue from Other = 5: Certificate is 6, ClientCertificate 7, Authority
    /// 8 and Stalled 9. These are persisted, so inserting before them renumbers stored reasons.
    /// </summary>
    Certificate,

    // The local client certificate and key were rejected at their use.
    ClientCertificate,

    Authority,

    Stalled,

    // Appended; the numbers above stay as stored.
    TooManyRedirects = 10,
}

// Why a request's address was refused.
public enum AddressRefusal
{
    Required = 0,
    UnsupportedScheme = 1,
    Invalid = 2,
}

// Where a variable's value comes from.
public enum VariableSourceKind
{
    // A collection's inline scope variables.
    Collection = 0,

    // A folder's own inline scope variables.
    Folder = 1,

    // The active environment.
    Environment = 2,

    // The global environment.
    Global = 3,

    // Iteration data of a run.
    IterationData = 4,
}

// Why an OAuth 2.0 token could not be supplied; the whole send fails
// rather than going out unauthenticated.
public enum OAuthTokenRefusalReason
{
    // No token remembered and none asked for yet.
    Missing,

    /// <summary>
    /// No member here is numbered: Missing is 0, Expired 1, ClientInvalid 2, through TokenUnread at
    /// 5, fixed by declaration order.
    /// </summary>
    Expired,
    ClientInvalid,

    // The authorisation server refused to renew in time.
    RenewalRefused,

    // The server could not be reached to renew in time.
    RenewalUnreachable,

    // The remembered grant carries no readable token.
    TokenUnread,
}

// Why an AWS Signature Version 4 request could not be signed.
public enum AwsRefusalReason
{
    /// <summary>
    /// Implicit values, from ServiceRequired at 0 through Unavailable at 7, fixed by declaration
    /// order.
    /// </summary>
    ServiceRequired,

    ProfileRequired,

    AccessKeyIdRequired,

    // The region is not a non-empty DNS-style identifier like
    // "eu-west-1".
    RegionInvalid,

    // A named shared credential profile could not be found.
    ProfileMissing,

    // No profile, and no environment pair, read.
    CredentialsMissing,

    RegionMissing,

    Unavailable,
}

// Why the assembled multipart form body could not be produced.
public enum FileRefusalReason
{
    /// <summary>
    /// NotFound, Denied and Unavailable are 0, 1 and 2, as in IterationDataRefusalReason, but the
    /// two types are separate.
    /// </summary>
    NotFound,

    Denied,
    Unavailable,
    Changed,

    // Appended; the numbers above stay as stored.
    NotAFile = 4,
    TooLarge = 5,
}
