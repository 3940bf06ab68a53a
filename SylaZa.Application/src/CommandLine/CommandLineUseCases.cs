using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.CommandLine;

/// <summary>
/// Что вернул запрос <see cref="GetCommandLine"/> — куда встанет команда и установлена ли она.
/// </summary>
public sealed record CommandLineState
{
    /// <summary>Команда недоступна — в этой сборке её нет вовсе.</summary>
    public static CommandLineState Unavailable { get; } = new();

    /// <summary>Куда встанет команда; пусто, когда она недоступна.</summary>
    public string? CommandPath { get; init; }

    /// <summary>Установлена ли команда.</summary>
    public bool Installed { get; init; }
}

/// <summary>
/// Читает, установлена ли команда и куда она встанет.
/// </summary>
public sealed record GetCommandLine : IQuery<CommandLineState>;

internal sealed class GetCommandLineHandler(ICommandLineInstaller installer)
    : IQueryHandler<GetCommandLine, CommandLineState>
{
    private ICommandLineInstaller _installer = installer;

    /// <summary>
    /// The query carries no data and is not checked for null; the installer alone decides the
    /// state, including Unavailable.
    /// </summary>
    public Task<CommandLineState> HandleAsync(GetCommandLine query, CancellationToken cancellationToken)
    {
        return _installer.ReadAsync(cancellationToken);
    }
}

/// <summary>Что вернула установка — и команда, когда завершить её может только администратор.</summary>
public sealed record CommandLineInstallation
{
    /// <summary>
    /// The shared instances carry no Command; only ByAnAdministrator sets one, and it rejects a
    /// null, empty or whitespace command.
    /// </summary>
    public static CommandLineInstallation Installed { get; } = new() { Outcome = CommandLineInstallOutcome.Installed };

    public static CommandLineInstallation Unavailable { get; } =
        new() { Outcome = CommandLineInstallOutcome.Unavailable };

    public static CommandLineInstallation Failed { get; } = new() { Outcome = CommandLineInstallOutcome.Failed };

    /// <summary>Установку может завершить только администратор.</summary>
    /// <param name="command">Команда, которую должен выполнить администратор.</param>
    public static CommandLineInstallation ByAnAdministrator(string command)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(command);
        return new CommandLineInstallation
        {
            Outcome = CommandLineInstallOutcome.NeedsAdministrator,
            Command = command,
        };
    }

    /// <summary>
    /// Required, so every installation result names an outcome; Command is meaningful only when the
    /// outcome is NeedsAdministrator.
    /// </summary>
    public required CommandLineInstallOutcome Outcome { get; init; }

    /// <summary>Команда — только при <see cref="CommandLineInstallOutcome.NeedsAdministrator"/>.</summary>
    public string? Command { get; init; }
}

/// <summary>
/// Установить команду командной строки.
/// </summary>
public sealed record InstallCommandLine : ICommand<CommandLineInstallation>;
