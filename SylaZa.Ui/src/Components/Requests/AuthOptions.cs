using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using System.Collections.Generic;
using System.Linq;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// As opções de autenticação, depois do filtro dos esquemas que esta
/// distribuição oferece.
/// </summary>
internal static class AuthOptions
{
    /// <summary>
    /// As opções de <paramref name="all"/> cujo valor é um esquema oferecido.
    /// </summary>
    public static IReadOnlyList<DropdownOption> Offered(
        IReadOnlyList<DropdownOption> all, IReadOnlySet<AuthType> offered)
    {
        List<DropdownOption> result = new(all.Count);
        foreach (DropdownOption option in all)
        {
            // Options whose value does not parse as an AuthType are dropped as well as those not
            // offered; order of the input is kept.
            if (System.Enum.TryParse<AuthType>(option.Value, out AuthType type)
                && offered.Contains(type))
            {
                result.Add(option);
            }
        }
        return result;
    }

    /// <summary>
    /// O rótulo da opção de <paramref name="type"/>.
    /// </summary>
    public static string LabelOf(
        IReadOnlyList<DropdownOption> all, AuthType type)
    {
        string value = type.ToString();
        foreach (DropdownOption option in all)
        {
            // Falls back to the enum name when no option carries this type, so the caller always
            // gets some text.
            if (option.Value == value) return option.Label;
        }
        return value;
    }

    /// <summary>
    /// O que o provedor recusou, sem as recusas de <paramref name="field"/>.
    /// </summary>
    public static IReadOnlyList<OAuthFieldRefusal> Without(
        IReadOnlyList<OAuthFieldRefusal> refused, OAuthField field)
    {
        // The list is copied only on the first match: if nothing matches, the same instance comes
        // back with no allocation, which callers can detect by reference.
        List<OAuthFieldRefusal>? kept = null;
        for (int i = 0; i < refused.Count; i++)
        {
            if (refused[i].Field == field)
            {
                // On the first match, copy everything before it; later matches are simply not
                // added.
                kept ??= [.. refused.Take(i)];
            }
            else
            {
                // Before the first match kept is null, so earlier items are not added twice; they
                // were already copied by the Take.
                kept?.Add(refused[i]);
            }
        }

        return kept ?? refused;
    }
}
