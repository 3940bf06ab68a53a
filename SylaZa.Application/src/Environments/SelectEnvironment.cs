using Jalronor.Sdk.Application.Commands;
using EnvironmentsContract = SylaZa.Contracts.Environments;

namespace SylaZa.Application.Environments;

/// <summary>
/// Switches the collection's selected environment; <c>null</c> stops using one.
/// </summary>
/// <param name="CollectionId">The saved collection.</param>
/// <param name="EnvironmentId">The environment to use; <c>null</c> uses none.</param>
public sealed record SelectEnvironment(Guid CollectionId, Guid? EnvironmentId) : ICommand<EnvironmentsContract.EnvironmentChangeAnswer>;
