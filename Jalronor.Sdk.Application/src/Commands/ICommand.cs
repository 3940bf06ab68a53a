namespace Jalronor.Sdk.Application.Commands;

/// <summary>A command that answers nothing; its handler is an <c>ICommandHandler&lt;TCommand&gt;</c>.</summary>
public interface ICommand
{
}

/// <summary>A command that answers a <typeparamref name="TResponse"/>.</summary>
public interface ICommand<TResponse>
{
}

/// <summary>A command whose handler answers a stream of <typeparamref name="TItem"/>.</summary>
public interface IStreamCommand<TItem>
{
}
