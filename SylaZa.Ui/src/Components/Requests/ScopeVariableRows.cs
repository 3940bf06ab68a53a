using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Ui.Components.Forms;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

// \brief This class provides methods to translate a scope's variables between the persisted VariableDraft
// and the two-column editor's KeyValueRow. It also collects the rows' names and composes their checks.
internal static class ScopeVariableRows {
    /// <summary>Converts persisted variables to rows with every row enabled.</summary>
    /// \param variables Associated variables.
    /// \returns Rows.
    public static IReadOnlyList<KeyValueRow> ToTable(IReadOnlyList<VariableDraft> variables) {
        // Every row comes back enabled because a draft carries no enabled flag; ToSettings
        // likewise drops it, so a disabled row is still saved.
        KeyValueRow[] result = new KeyValueRow[variables.Count];

        for(int index = 0; index < result.Length; index++) {
            VariableDraft variable = variables[index];
            // Rows keep the drafts' order and count, so row i always corresponds to variables[i].
            result[index] = new KeyValueRow {
                Name = variable.Name,
                Value = variable.Value, Enabled = true,
                Secret = variable.Secret,
                Description = variable.Description
            };
        }

        return result;
    }

    /// <summary>Converts rows to persistable drafts.</summary>
    /// \param rows Interactive rows.
    /// \returns Persistable drafts.
    public static IReadOnlyList<VariableDraft> ToSettings(IReadOnlyList<KeyValueRow> rows) {
        VariableDraft[] result = new VariableDraft[rows.Count];

        for(int index = 0; index < result.Length; index++) {
            KeyValueRow row = rows[index];
            // A null row value is stored as an empty string, so a cleared cell round-trips as ""
            // rather than null.
            result[index] = new VariableDraft {Name = row.Name, Value = row.Value ?? string.Empty,
                Secret = row.Secret, Description = row.Description };
        }

        return result;
    }

    /// <summary>Collects the rows' name fields.</summary>
    /// \returns Names.
    public static IReadOnlyList<string?> NamesOf(IReadOnlyList<KeyValueRow> rows) {
        // Names stay positional and may be null, so the result lines up index for index with the
        // rows it came from.
        string?[] result = new string?[rows.Count];

        for(int index = 0; index < result.Length; index++)
            result[index] = rows[index].Name;

        return result;
    }

    /// <summary>Maps parallel results to checks.</summary>
    /// \param rows Associated rows.
    /// \param refusals Associated refusals.
    /// \param text Associated text.
    /// \returns Checks.
    public static IReadOnlyList<KeyValueCheck> ChecksOf(IReadOnlyList<KeyValueRow> rows, IReadOnlyList<ScopeVariableRefusal?> refusals, IStringLocalizer<ScopeSettingsEditor> text) {
        KeyValueCheck[] result = new KeyValueCheck[rows.Count];

        for(int index = 0; index < result.Length; index++) {
            // Refusals are matched by index; a list shorter than the rows leaves the extra rows
            // unrefused instead of throwing.
            ScopeVariableRefusal? refusal = index < refusals.Count ? refusals[index] : null;
            // A duplicate's message quotes the row's own name, while an invalid name is reported
            // with the fixed argument 100.
            result[index] = refusal switch {
                ScopeVariableRefusal.Invalid => new KeyValueCheck {NameError = text["ScopeSettingsEditor_VariableInvalid", EnvironmentLimits.VariableNameMaximumLength]},
                ScopeVariableRefusal.Taken => new KeyValueCheck {NameError = text["ScopeSettingsEditor_VariableTaken", rows[index].Name]},

                _ => KeyValueCheck.None
            };
        }

        return result;
    }
}
