// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Settings), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>The value of the settings section of <typeparamref name="T"/>.</summary>
public sealed record GetDesktopSettingsSection<T> : IQuery<T>;

internal sealed class GetDesktopSettingsSectionHandler<T>(IDesktopSettingsSection<T> section, IDesktopSettingsStore store) : IQueryHandler<GetDesktopSettingsSection<T>, T>
{
    public Task<T> HandleAsync(GetDesktopSettingsSection<T> query, CancellationToken cancellationToken) =>
        store.ReadSectionAsync(section, cancellationToken);
}
