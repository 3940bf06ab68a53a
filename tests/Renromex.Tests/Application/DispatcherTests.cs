/*
 * Checks the dispatcher over a real service provider whose application types are registered from
 * this test assembly. Commands, queries and streams reach the handlers nested in this class, and
 * two pipeline behaviours wrap the command. A singleton Trail is shared by the behaviours and the
 * handler, so the order in which they run can be asserted.
 */
using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.DependencyInjection;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Application.Queries;
using Microsoft.Extensions.DependencyInjection;

namespace Renromex.Tests.Application;

public sealed class DispatcherTests
{
    [Fact]
    public async Task Sends_commands_queries_and_streams_to_their_handlers_through_the_behaviours_outer_to_inner()
    {
        await using ServiceProvider services = Compose();
        var trail = services.GetRequiredService<Trail>();
        var dispatcher = new Dispatcher(services);

        // 2.5 doubled is 5.0. The int 5 is widened to decimal, and decimal equality ignores scale,
        // so the two are equal.
        Assert.Equal(5, await dispatcher.SendAsync(new Double(2.5m)));
        // The trail pins the nesting: Outer runs and calls next into Inner, which calls next into
        // the handler.
        Assert.Equal(["outer", "inner", "double"], trail.Steps);
        Assert.Equal("hello ada", await dispatcher.QueryAsync(new Greet("ada")));

        List<int> counted = [];
        await foreach (int item in dispatcher.Stream(new Count(3)))
        {
            counted.Add(item);
        }

        Assert.Equal([1, 2, 3], counted);
    }

    [Fact]
    public async Task A_request_with_no_handler_fails_with_HandlerNotFoundException()
    {
        await using ServiceProvider services = Compose();
        var dispatcher = new Dispatcher(services);

        // No class here handles Unhandled, so the send is expected to throw, with the request type
        // named in the message.
        var failure = await Assert.ThrowsAsync<HandlerNotFoundException>(() => dispatcher.SendAsync(new Unhandled()));
        Assert.Contains(nameof(Unhandled), failure.Message);
    }

    private static ServiceProvider Compose() =>
        new ServiceCollection()
            .AddSingleton<Trail>()
            .AddApplication(typeof(DispatcherTests).Assembly)
            .BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });

    public sealed class Trail
    {
        public List<string> Steps { get; } = [];
    }

    public sealed record Double(decimal Value) : ICommand<decimal>;

    public sealed record Greet(string Name) : IQuery<string>;

    public sealed record Count(int To) : IStreamCommand<int>;

    public sealed record Unhandled : ICommand;

    public sealed class DoubleHandler(Trail trail) : ICommandHandler<Double, decimal>
    {
        public Task<decimal> HandleAsync(Double command, CancellationToken cancellationToken)
        {
            trail.Steps.Add("double");
            return Task.FromResult(command.Value * 2);
        }
    }

    public sealed class GreetHandler : IQueryHandler<Greet, string>
    {
        public Task<string> HandleAsync(Greet query, CancellationToken cancellationToken) =>
            Task.FromResult($"hello {query.Name}");
    }

    public sealed class CountHandler : IStreamCommandHandler<Count, int>
    {
        public async IAsyncEnumerable<int> Handle(Count command, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            for (int item = 1; item <= command.To; item++)
            {
                // Yielding makes each item arrive after a real await, so the stream is consumed
                // asynchronously rather than all at once.
                await Task.Yield();
                yield return item;
            }
        }
    }

    public sealed class Outer(Trail trail) : IPipelineBehavior<Double, decimal>
    {
        public Task<decimal> HandleAsync(Double request, RequestHandlerDelegate<decimal> next, CancellationToken cancellationToken)
        {
            trail.Steps.Add("outer");
            return next();
        }
    }

    public sealed class Inner(Trail trail) : IPipelineBehavior<Double, decimal>
    {
        public Task<decimal> HandleAsync(Double request, RequestHandlerDelegate<decimal> next, CancellationToken cancellationToken)
        {
            trail.Steps.Add("inner");
            return next();
        }
    }
}
