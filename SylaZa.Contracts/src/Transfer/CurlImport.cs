using SylaZa.Contracts.Requests;

namespace SylaZa.Contracts.Transfer;

/// <summary>
/// A curl command read for import: the request it comes to, a suggested name and the options
/// passed over. Without a draft the text could not be read as curl.
/// </summary>
public sealed record CurlImport
{
    /// <summary>The request the command comes to, or <c>null</c> when it could not be read.</summary>
    public RequestDraft? Draft { get; init; }

    /// <summary>The suggested name of the new request.</summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>The options the reading passed over.</summary>
    public IReadOnlyList<string> Ignored { get; init; } = [];
}
