using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Settings;

namespace SylaZa.Application.Settings;

/// <summary>
///     The general choice as an earlier build wrote it: just the two flags. It has to be a type of its own,
///     because the general section is now read and written differently.
/// </summary>
internal sealed record EarlierGeneralChoice
{
    /// <summary>
    ///     Whether the collections worked in last time open again - null, when this choice was the other one.
    /// </summary>
    public bool? ReopenOpenCollections { get; init; }

    /// <summary>
    ///     Whether the one that was last open opens again.
    /// </summary>
    public bool? ReopenLastCollection { get; init; }
}

/// <summary>
///     Decides whether this run carries an earlier build's reopening choice forward.
/// </summary>
/// <remarks>
///     The choice moved from the general section to the reopening section. So where reopening still has no
///     choice and general still answers the flags, the earlier build asked this question and this run answers
///     it itself: a "no" is sent on as the reopening choice, a yes leaves the launch as it is. A run that finds
///     a choice in the reopening section stops here.
/// </remarks>
internal static class EarlierReopening
{
    /// <summary>
    ///     The earlier build's general section.
    /// </summary>
    private static readonly IDesktopSettingsSection<EarlierGeneralChoice> General =
            new SettingsSectionRead<EarlierGeneralChoice>("general", SettingsJsonContext.Default.EarlierGeneralChoice, new EarlierGeneralChoice());

    /// <summary>
    ///     This build's reopening section.
    /// </summary>
    private static readonly IDesktopSettingsSection<ReopeningWritten> Reopening =
            new SettingsSectionRead<ReopeningWritten>("reopening", SettingsJsonContext.Default.ReopeningWritten, new ReopeningWritten());

    /// <summary>
    ///     Carries the choice across when there is one to carry.
    /// </summary>
    /// <param name="store">The window's settings store.</param>
    /// <param name="dispatcher">The window's dispatcher.</param>
    /// <param name="cancellationToken">Stops the wait for the file.</param>
    /// <returns>Completes once the decision is made.</returns>
    /// <remarks>
    ///     Only when the reopening section holds no choice yet, and only when the earlier build's answer was no:
    ///     a yes needs nothing sent, and where the earlier build made no choice at all the host still has to ask.
    /// </remarks>
    public static async Task CarryAsync(IDesktopSettingsStore store, IDispatcher dispatcher, CancellationToken cancellationToken)
    {
        // A written choice, yes or no, ends the carrying: it is never overwritten from the earlier
        // general section, so this runs at most once per store in effect.
        if ((await store.ReadSectionAsync(Reopening, cancellationToken).ConfigureAwait(false)).AtStart is not null)
        {
            return;
        }

        // The general section reads with an empty choice as its fallback, so a file with no
        // general section, or no flags in it, gives both flags null.
        EarlierGeneralChoice choice = await store.ReadSectionAsync(General, cancellationToken).ConfigureAwait(false);

        // The open-collections flag decides where it is set; the last-collection flag counts only
        // when it is null. Only a written false sends anything: true and null both fall through.
        if ((choice.ReopenOpenCollections ?? choice.ReopenLastCollection) is false)
        {
            // Sending the choice, rather than writing the section here, leaves the write to
            // whatever handles it, so the next run finds AtStart set and returns early.
            await dispatcher.SendAsync(new ChooseReopening(false), cancellationToken).ConfigureAwait(false);
        }
    }
}
