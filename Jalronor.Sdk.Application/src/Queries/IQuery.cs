namespace Jalronor.Sdk.Application.Queries;

/// <summary>A query that answers nothing.</summary>
public interface IQuery
{
}

/// <summary>A query that answers a <typeparamref name="TResponse"/>.</summary>
public interface IQuery<TResponse>
{
}

/// <summary>A query whose handler answers a stream of <typeparamref name="TItem"/>.</summary>
public interface IStreamQuery<TItem>
{
}
