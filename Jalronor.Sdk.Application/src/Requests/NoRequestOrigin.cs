namespace Jalronor.Sdk.Application.Requests;

/// <summary>The origin when no HTTP request is being served: the loopback address.</summary>
public sealed class NoRequestOrigin : IRequestOrigin
{
    public static readonly NoRequestOrigin Instance = new();

    private NoRequestOrigin()
    {
    }

    public Uri Origin { get; } = new("http://localhost/");
}
