using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Ui.Components.Shell;
using SylaZa.Contracts.Environments;

namespace SylaZa.Ui.Components.Environments;

/// <summary>
/// The environment switcher's entries: each environment by id.
/// </summary>
public static class EnvironmentChoices
{
    /// <summary>
    /// The switcher's entries, one per environment, keyed by its id and labelled
    /// with its name.
    /// </summary>
    public static IReadOnlyList<HeaderChoiceOption> Of(IEnumerable<EnvironmentDraft> environments)
    {
        // The list is filled eagerly, so the switcher's entries do not re-run the selection each
        // time they are read. An environment without an id yields an entry with no key.
        List<HeaderChoiceOption> choices = [.. environments.Select(environment => new HeaderChoiceOption { Key = KeyOf(environment.Id), Label = environment.Name })];
        // Entries keep the order the environments came in.
        return new CommandChoices<HeaderChoiceOption>(choices);
    }

    /// <summary>
    /// A switcher entry's value for one environment: its id rendered flat, or
    /// none when there is no id.
    /// </summary>
    /// <param name="id">The environment.</param>
    /// <returns>The switcher entry's value, or none without an id.</returns>
    [return: NotNullIfNotNull(nameof(id))]
    public static string? KeyOf(Guid? id)
        => id is null ? null : id.Value.ToString("N", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// An entry's environment - none for an entry without a value.
    /// </summary>
    /// <param name="key">The entry's value.</param>
    /// <returns>The environment it stands for, or none.</returns>
    public static Guid? IdOf(string? key)
        => key is null ? null : Guid.ParseExact(key, "N");
}
