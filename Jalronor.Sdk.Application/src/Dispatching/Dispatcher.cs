/*
 * Routes commands, queries and streaming requests to their handlers through generic wrapper
 * objects that are built by reflection and cached per runtime message type. Each request type gets
 * a closed wrapper type created with MakeGenericType and Activator. The wrapper is stored in a
 * static dictionary and given this dispatcher's DispatchScope. Non-streaming calls first check
 * whether the scope has ended. Dispose ends that scope, after which non-streaming sends and
 * queries complete as canceled.
 */
using System.Collections.Concurrent;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching.Internal;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Application.Dispatching;

/// <summary>
/// Represents the dispatcher engine.
/// </summary>
public sealed class Dispatcher : IDispatcher
{
    /// <summary>
    /// The caches are static, so every Dispatcher instance shares them. Under a race GetOrAdd may
    /// run the factory more than once, but only one wrapper per key is kept and returned.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, CommandHandlerWrapperBase> CommandWrappers = new();

    /// <summary>
    /// The key pairs the runtime command type with TResponse. A command class implementing both
    /// ICommand&lt;int&gt; and ICommand&lt;string&gt; therefore gets two separate wrappers. The
    /// value is typed object and cast back at the call site.
    /// </summary>
    private static readonly ConcurrentDictionary<(Type CommandType, Type ResponseType), object> CommandWrappersWithResponse = new();

    private static readonly ConcurrentDictionary<Type, QueryHandlerWrapperBase> QueryWrappers = new();

    private static readonly ConcurrentDictionary<(Type QueryType, Type ResponseType), object> QueryWrappersWithResponse = new();

    private static readonly ConcurrentDictionary<(Type StreamQueryType, Type ResponseType), object> StreamQueryWrappers = new();

    private static readonly ConcurrentDictionary<(Type CommandType, Type ResponseType), object> StreamCommandWrappers = new();

    /// <summary>
    /// Created once per dispatcher and passed to every wrapper call. Ending it in Dispose is what
    /// makes later calls return canceled tasks.
    /// </summary>
    private readonly DispatchScope _scope;

    /// <summary>
    /// Initializes a new instance of the <see cref="Dispatcher"/> class.
    /// </summary>
    /// <param name="services">The service provider.</param>
    public Dispatcher(IServiceProvider services)
    {
        _scope = new DispatchScope(services);
    }

    /// <inheritdoc />
    public Task SendAsync(ICommand command, CancellationToken cancellationToken = default)
    {
        // A null argument throws synchronously, before the ended check, rather than producing a
        // faulted task.
        ArgumentNullException.ThrowIfNull(command);

        if (_scope.HasEnded)
        {
            // The ended check runs before any wrapper lookup, so a disposed dispatcher never
            // touches the caches or handlers.
            return Task.FromCanceled(_scope.Ended);
        }

        // The runtime type is used, not the static parameter type. For example, a command of class
        // CreateOrder yields CommandHandlerWrapper<CreateOrder>, and a subclass of it gets its own
        // entry.
        var wrapper = CommandWrappers.GetOrAdd(
            command.GetType(),
            commandType => (CommandHandlerWrapperBase)Activator.CreateInstance(typeof(CommandHandlerWrapper<>).MakeGenericType(commandType))!);

        if (CallerContext.MustBeLeft)
        {
            // The lambda reads everything from the state tuple, so it captures no locals.
            return CallerContext.Leave(
                (wrapper, command, _scope, cancellationToken),
                state => state.wrapper.HandleAsync(state.command, state._scope, state.cancellationToken));
        }

        return wrapper.HandleAsync(command, _scope, cancellationToken);
    }

    /// <inheritdoc />
    public Task<TResponse> SendAsync<TResponse>(
        ICommand<TResponse> command,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(command);

        if (_scope.HasEnded)
        {
            return Task.FromCanceled<TResponse>(_scope.Ended);
        }

        // The cast is safe only because the factory for this key always builds
        // CommandHandlerWrapper<TCommand, TResponse>, and the key carries TResponse.
        var wrapper = (CommandHandlerWrapperBase<TResponse>)CommandWrappersWithResponse.GetOrAdd(
            (command.GetType(), typeof(TResponse)),
            key => Activator.CreateInstance(typeof(CommandHandlerWrapper<,>).MakeGenericType(key.CommandType, key.ResponseType))!);

        if (CallerContext.MustBeLeft)
        {
            return CallerContext.Leave(
                (wrapper, command, _scope, cancellationToken),
                state => state.wrapper.HandleAsync(state.command, state._scope, state.cancellationToken));
        }

        return wrapper.HandleAsync(command, _scope, cancellationToken);
    }

    /// <inheritdoc />
    public Task QueryAsync(IQuery query, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        if (_scope.HasEnded)
        {
            return Task.FromCanceled(_scope.Ended);
        }

        var wrapper = QueryWrappers.GetOrAdd(
            query.GetType(),
            queryType => (QueryHandlerWrapperBase)Activator.CreateInstance(typeof(QueryHandlerWrapper<>).MakeGenericType(queryType))!);

        if (CallerContext.MustBeLeft)
        {
            return CallerContext.Leave(
                (wrapper, query, _scope, cancellationToken),
                state => state.wrapper.HandleAsync(state.query, state._scope, state.cancellationToken));
        }

        return wrapper.HandleAsync(query, _scope, cancellationToken);
    }

    /// <inheritdoc />
    public Task<TResponse> QueryAsync<TResponse>(
        IQuery<TResponse> query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        if (_scope.HasEnded)
        {
            return Task.FromCanceled<TResponse>(_scope.Ended);
        }

        var wrapper = (QueryHandlerWrapperBase<TResponse>)QueryWrappersWithResponse.GetOrAdd(
            (query.GetType(), typeof(TResponse)),
            key => Activator.CreateInstance(typeof(QueryHandlerWrapper<,>).MakeGenericType(key.QueryType, key.ResponseType))!);

        if (CallerContext.MustBeLeft)
        {
            return CallerContext.Leave(
                (wrapper, query, _scope, cancellationToken),
                state => state.wrapper.HandleAsync(state.query, state._scope, state.cancellationToken));
        }

        return wrapper.HandleAsync(query, _scope, cancellationToken);
    }

    /// <inheritdoc />
    public IAsyncEnumerable<TItem> Stream<TItem>(
        IStreamQuery<TItem> query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Unlike the task-returning methods, the stream methods do not check whether the scope has
        // ended before building the wrapper.
        var wrapper = (StreamQueryHandlerWrapperBase<TItem>)
            StreamQueryWrappers.GetOrAdd(
                (query.GetType(), typeof(TItem)),
                key => Activator.CreateInstance(
                    typeof(StreamQueryHandlerWrapper<,>).MakeGenericType(key.StreamQueryType, key.ResponseType))!);

        // The stream is always passed through CallerContext.Leave, whatever the value of
        // MustBeLeft.
        return CallerContext.Leave(
            wrapper.Handle(query, _scope, cancellationToken));
    }

    /// <inheritdoc />
    public IAsyncEnumerable<TItem> Stream<TItem>(
        IStreamCommand<TItem> command,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(command);

        var wrapper = (StreamCommandHandlerWrapperBase<TItem>)
            StreamCommandWrappers.GetOrAdd(
                (command.GetType(), typeof(TItem)),
                key => Activator.CreateInstance(
                    typeof(StreamCommandHandlerWrapper<,>).MakeGenericType(key.CommandType, key.ResponseType))!);

        return CallerContext.Leave(
            wrapper.Handle(command, _scope, cancellationToken));
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Only the scope is ended. The static wrapper caches outlive this instance and stay in use
        // by other dispatchers.
        _scope.End();
    }
}
