// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Settings), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>Keeps <paramref name="Value"/> as the settings section of <typeparamref name="T"/>.</summary>
public sealed record SaveDesktopSettingsSection<T>(T Value) : ICommand;

internal sealed class SaveDesktopSettingsSectionHandler<T>(IDesktopSettingsSection<T> section, IDesktopSettingsStore store) : ICommandHandler<SaveDesktopSettingsSection<T>>
{
    public Task HandleAsync(SaveDesktopSettingsSection<T> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return store.WriteSectionAsync(section, command.Value, cancellationToken);
    }
}
