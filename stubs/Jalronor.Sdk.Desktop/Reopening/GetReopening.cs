// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Reopening), not to be had: written from its callers.
using System.Text.Json.Serialization;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>The reopening choice; until the person makes one, what was open opens again.</summary>
public sealed record GetReopening : IQuery<ReopeningChoice>;

internal sealed class GetReopeningHandler(IDesktopSettingsStore store) : IQueryHandler<GetReopening, ReopeningChoice>
{
    public async Task<ReopeningChoice> HandleAsync(GetReopening query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ReopeningSection written = await store.ReadSectionAsync(ReopeningSection.Section, cancellationToken).ConfigureAwait(false);
        return new ReopeningChoice(written.AtStart ?? true);
    }
}

/// <summary>The choice as the settings' <c>reopening</c> section keeps it: null while none is made.</summary>
internal sealed record ReopeningSection
{
    public static readonly IDesktopSettingsSection<ReopeningSection> Section = new Kept();

    public bool? AtStart { get; init; }

    private sealed class Kept : IDesktopSettingsSection<ReopeningSection>
    {
        public string Name => "reopening";

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<ReopeningSection> TypeInfo => ReopeningJsonContext.Default.ReopeningSection;

        public ReopeningSection Default { get; } = new();
    }
}

[JsonSourceGenerationOptions(System.Text.Json.JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(ReopeningSection))]
internal sealed partial class ReopeningJsonContext : JsonSerializerContext;
