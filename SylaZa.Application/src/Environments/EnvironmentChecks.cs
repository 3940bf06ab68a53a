using System.Collections.Generic;
using SylaZa.Contracts.Environments;
using SylaZa.Domain.Environments;

namespace SylaZa.Application.Environments;

/// <summary>
/// The checks that decide about an environment's name and its variables but don't change them, for the UI to use while
/// the editor is open.
/// </summary>
public static class EnvironmentChecks
{
    /// <summary>
    /// Why an environment's name can't be accepted — empty, over the domain's maximum, or taken by another of the collection's —
    /// or <see langword="null"/> when it can be accepted.
    /// </summary>
    /// <param name="name">The candidate name.</param>
    /// <param name="others">The collection's other environments' names.</param>
    public static EnvironmentRefusal? NameRefusal(string name, IEnumerable<string> others) =>
        ApiEnvironment.NameRefusal(name, others) is { } refused ? EnvironmentTranslation.Refusal(refused) : null;

    /// <summary>Whether <paramref name="name"/> could be a variable's name.</summary>
    /// <param name="name">The variable's name.</param>
    public static bool IsValidVariableName(string name) => Variable.IsValidName(name);
}
