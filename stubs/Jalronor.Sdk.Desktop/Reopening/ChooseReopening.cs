// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Reopening), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>Keeps the person's reopening choice in the settings.</summary>
public sealed record ChooseReopening(bool AtStart) : ICommand;

internal sealed class ChooseReopeningHandler(IDesktopSettingsStore store) : ICommandHandler<ChooseReopening>
{
    public Task HandleAsync(ChooseReopening command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return store.WriteSectionAsync(ReopeningSection.Section, new ReopeningSection { AtStart = command.AtStart }, cancellationToken);
    }
}
