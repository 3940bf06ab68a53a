using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Application.Requests;
using Jalronor.Sdk.Application.UnitOfWork;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using System;
using System.Linq;
using System.Reflection;

namespace Jalronor.Sdk.Application.DependencyInjection;

/// <summary>Registration helpers for the Jalronor application layer's own services.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Open definitions matched against each implemented interface; a type implementing none of
    /// these is never registered.
    /// </summary>
    private static readonly Type[] HandlerInterfaceDefinitions =
    [
        typeof(ICommandHandler<>), typeof(ICommandHandler<,>),
        typeof(IQueryHandler<>), typeof(IQueryHandler<,>),
        typeof(IStreamQueryHandler<,>), typeof(IStreamCommandHandler<,>),
        typeof(IDomainEventHandler<>),
        typeof(IPipelineBehavior<,>), typeof(IStreamPipelineBehavior<,>),
    ];

    /// <summary>
    /// Registers the application's own services (the unit-of-work after-commit effects
    /// scope) and discovers handlers in <paramref name="assembly"/>: if the assembly carries
    /// a <c>[GenerateJalronorHandlers]</c> attribute, the generated registrations are used;
    /// otherwise the assembly is reflection-scanned for concrete implementations of the
    /// application handler and behaviour interfaces.
    /// </summary>
    public static IServiceCollection AddApplication(this IServiceCollection services, Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(assembly);

        // TryAdd keeps any earlier registration, so a host may replace these before or across
        // repeated AddApplication calls.
        services.TryAddScoped<IAfterCommitEffects, AfterCommitEffects>();
        services.TryAddSingleton<IRequestOrigin>(NoRequestOrigin.Instance);

        // A generated registration replaces the scan entirely; the scan never runs for that
        // assembly.
        if (assembly.GetCustomAttribute<ApplicationHandlersAttribute>() is { } registration)
        {
            registration.Register(services);
            return services;
        }

        Scan(services, assembly);

        return services;
    }

    private static void Scan(IServiceCollection services, Assembly assembly)
    {
        // GetTypes throws ReflectionTypeLoadException when any type in the assembly fails to load.
        foreach (var type in assembly.GetTypes().Where(type => type is { IsClass: true, IsAbstract: false }))
        {
            foreach (var contract in type.GetInterfaces())
            {
                // Non-generic interfaces cannot match any open definition above.
                if (!contract.IsGenericType)
                {
                    continue;
                }

                var definition = contract.GetGenericTypeDefinition();

                if (!HandlerInterfaceDefinitions.Contains(definition))
                {
                    continue;
                }

                // An open generic class such as Behavior<TReq, TRes> can only be registered
                // against the open definition, so the container closes it per request.
                var service = type.IsGenericTypeDefinition ? definition : contract;
                // AddTransient, not TryAdd: scanning the same assembly twice registers duplicates,
                // and a type implementing two handler interfaces is registered once per interface.
                services.AddTransient(service, type);
            }
        }
    }
}
