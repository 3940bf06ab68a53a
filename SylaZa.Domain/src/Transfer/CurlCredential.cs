namespace SylaZa.Domain.Transfer;

/// <summary>The user and password of a Basic authentication, written back as curl's <c>-u</c>.</summary>
public sealed record CurlCredential
{
    public required string User { get; init; }

    public required string Password { get; init; }
}
