namespace SylaZa.Application.Environments;

using SylaZa.Contracts.Environments;
using Jalronor.Sdk.Application.Commands;

/// <summary>
/// A collection's globals, replaced at once.
/// </summary>
/// <param name="Globals">The globals, values and all.</param>
public sealed record SaveGlobalVariables(
    GlobalVariablesDraft Globals)
    : ICommand<EnvironmentChangeAnswer>;
