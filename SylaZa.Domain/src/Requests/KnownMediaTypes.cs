using System.Collections.Generic;

namespace SylaZa.Domain.Requests;

/// <summary>
/// The media types an author can choose from without remembering their exact spelling.
/// </summary>
public static class KnownMediaTypes
{
    public static IReadOnlyList<string> All { get; } =
    [
        "application/json",
        "application/xml",
        "application/x-www-form-urlencoded",
        "multipart/form-data",
        "text/plain",
        "text/html",
        "text/csv",
        "application/octet-stream",
        "application/graphql-response+json",
        "application/problem+json",
        "*/*",
    ];
}
