namespace Jalronor.Sdk.Application.Pipeline;

/// <summary>The response that behaviors see for a request that answers nothing.</summary>
public readonly record struct Unit
{
    public static readonly Unit Value = default;
}
