// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
using System.Collections.Concurrent;
using System.Reflection;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Ui.DependencyInjection;

/// <summary>Adds the UI kit's services: its icons, the keyboard, the clipboard.</summary>
public static class UiServiceCollectionExtensions
{
    public static IServiceCollection AddUi(this IServiceCollection services, Action<UiBuilder>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        var ui = new UiBuilder();
        configure?.Invoke(ui);
        services.TryAddSingleton<Keyboard>();
        services.TryAddScoped<Clipboard>();
        services.TryAddSingleton<IIconSet>(new EmbeddedIcons(ui.Icons));
        return services;
    }
}

/// <summary>What AddUi is told: where the icons are.</summary>
public sealed class UiBuilder
{
    internal List<(Assembly Assembly, string Prefix)> Icons { get; } = [];

    /// <summary>Icons embedded in the assembly as {prefix}{name}-light.svg and {prefix}{name}-dark.svg.</summary>
    public UiBuilder AddIcons(Assembly assembly, string prefix)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        ArgumentNullException.ThrowIfNull(prefix);
        Icons.Add((assembly, prefix));
        return this;
    }
}

/// <summary>Icons read from embedded resources, the first place that has the name winning; each read once.</summary>
sealed class EmbeddedIcons(IReadOnlyList<(Assembly Assembly, string Prefix)> places) : IIconSet
{
    static readonly IconGlyph None = new() { Light = "", Dark = "" };
    readonly ConcurrentDictionary<string, IconGlyph> _read = new(StringComparer.Ordinal);

    public IconGlyph Glyph(string name) =>
        string.IsNullOrWhiteSpace(name) || name.Contains("..") ? None : _read.GetOrAdd(name, Read);

    IconGlyph Read(string name)
    {
        foreach (var (assembly, prefix) in places)
        {
            var light = Text(assembly, $"{prefix}{name}-light.svg");
            var dark = Text(assembly, $"{prefix}{name}-dark.svg");
            if (light is not null || dark is not null) return new IconGlyph { Light = light ?? dark!, Dark = dark ?? light! };
        }
        return None;
    }

    static string? Text(Assembly assembly, string resource)
    {
        using var stream = assembly.GetManifestResourceStream(resource);
        if (stream is null) return null;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
