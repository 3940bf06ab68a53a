using System.Linq;
using SylaZa.Contracts.Sending;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Responses;

/// <summary>How the panel words the variables refusal.</summary>
public static class VariableRefusalWording
{
    /// <summary>The displayed wording of a variables refusal.</summary>
    /// <param name="responseText">The panel's product voice; the refusal never reaches it word by word.</param>
    /// <param name="refusal">The refusal.</param>
    public static string Of(IStringLocalizer<ResponsePanel> responseText, VariableRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(responseText);
        ArgumentNullException.ThrowIfNull(refusal);
        // The separator is localized, so each language chooses how variable names are joined
        // inside a sentence.
        var separator = responseText["ResponsePanel_Variables_Separator"];
        return string.Join(' ', Sayings(refusal, separator).Select(said => said.In(responseText)));
    }

    /// <summary>Space-separated variables refusal keys that can still be required.</summary>
    /// <param name="refusal">The refusal.</param>
    public static string? KeysOf(VariableRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);
        // Keys do not depend on the separator, so an empty one is enough here. With no names at
        // all this returns an empty string, not null.
        return string.Join(' ', Sayings(refusal, string.Empty).Select(said => said.Key));
    }

    /// <summary>
    /// At most two messages are produced, one for environment names and one for dynamic names, in
    /// that order. Joining them with a space assumes each is a full sentence.
    /// </summary>
    private static List<Said> Sayings(VariableRefusal refusal, string separator)
    {
        List<Said> sayings = new(2);
        if (refusal.EnvironmentNames.Count > 0)
        {
            var names = string.Join(separator, refusal.EnvironmentNames);
            // With no environment selected the names are reported as lacking one. Otherwise a
            // refused secret takes precedence over the plain undefined wording.
            sayings.Add(refusal.Environment is null
                ? new Said("ResponsePanel_Variables_NoEnvironment", names)
                : refusal.SecretRefused
                    ? new Said("ResponsePanel_Variables_SecretRefused", refusal.Environment, names)
                    : new Said("ResponsePanel_Variables_Undefined", refusal.Environment, names));
        }

        if (refusal.DynamicNames.Count > 0)
        {
            sayings.Add(new Said("ResponsePanel_Variables_UnknownDynamic", string.Join(separator, refusal.DynamicNames)));
        }

        return sayings;
    }
}
