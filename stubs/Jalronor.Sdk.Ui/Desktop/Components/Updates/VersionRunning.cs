// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using System.Reflection;

namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

/// <summary>The version of the app running, read from its entry assembly.</summary>
public sealed class VersionRunning
{
    /// <summary>The version, without build metadata; null when the app names none.</summary>
    public Task<string?> ReadAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var assembly = Assembly.GetEntryAssembly();
        var version = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? assembly?.GetName().Version?.ToString();
        var plus = version?.IndexOf('+', StringComparison.Ordinal) ?? -1;
        return Task.FromResult(plus > 0 ? version![..plus] : version);
    }
}
