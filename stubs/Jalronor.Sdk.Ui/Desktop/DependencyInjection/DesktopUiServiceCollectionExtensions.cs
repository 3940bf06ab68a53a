// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Jalronor.Sdk.Desktop.Ui.Components.Documentation;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Desktop.Ui.Components.History;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Ui.DependencyInjection;

/// <summary>Adds the desktop UI kit's services.</summary>
public static class DesktopUiServiceCollectionExtensions
{
    /// <summary>Adds each window's notification centre, and the clipboard copying that tells it.</summary>
    public static IServiceCollection AddWindowNotifications(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddScoped<WindowNotificationCentre>();
        services.TryAddScoped<WindowCopying>();
        return services;
    }

    /// <summary>Adds the words a history's days and times are shown in.</summary>
    public static IServiceCollection AddDesktopHistoryTimes(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton(TimeProvider.System);
        services.TryAddSingleton<RelativeTime>();
        return services;
    }

    /// <summary>Adds saving a file to a path on this machine, asked in the window.</summary>
    public static IServiceCollection AddDesktopFileSaving(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddScoped<DesktopFileSaving>();
        return services;
    }

    /// <summary>Adds the version of the app running.</summary>
    public static IServiceCollection AddDesktopVersionRunning(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<VersionRunning>();
        return services;
    }

    /// <summary>Adds the help topics <paramref name="register"/> declares, each as a <see cref="HelpTopic"/> instance.</summary>
    public static IServiceCollection AddHelpTopics(this IServiceCollection services, Action<HelpTopicsBuilder> register)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(register);
        var topics = new HelpTopicsBuilder();
        register(topics);
        foreach (var topic in topics.Topics)
        {
            services.AddSingleton(topic);
        }

        services.TryAddScoped<HelpTopics>();
        return services;
    }

    /// <summary>Adds the documentation <paramref name="register"/> declares, its words in <typeparamref name="T"/>'s resources.</summary>
    public static IServiceCollection AddDocumentation<T>(this IServiceCollection services, Action<DocumentationBuilder> register)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(register);
        var documentation = new DocumentationBuilder();
        register(documentation);
        services.AddSingleton(new DocumentationTopics(typeof(T), documentation.Topics));
        return services;
    }
}
