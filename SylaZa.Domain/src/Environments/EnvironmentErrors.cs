using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Environments;

/// <summary>
/// The errors the environment dialogues and the domain agree on: a code per refusal and the field
/// (<see cref="NameField"/> or <see cref="VariablesField"/>) the dialogue shows the refusal against
/// — the pane that owns the error line.
/// </summary>
public static class EnvironmentErrors
{
    /// <summary>The field the environment dialogue shows a name refusal against.</summary>
    public const string NameField = "name";

    /// <summary>The field the environment dialogue shows a variable refusal against.</summary>
    public const string VariablesField = "variables";

    /// <summary>The error code for a blank environment name.</summary>
    public const string NameRequiredCode = "renromex.environments.name_required";

    /// <summary>The error code for an overlong environment name.</summary>
    public const string NameTooLongCode = "renromex.environments.name_too_long";

    /// <summary>The error code for an environment name taken within its collection.</summary>
    public const string NameTakenCode = "renromex.environments.name_taken";

    /// <summary>The error code for a variable named outside <see cref="Variable.IsValidName"/>'s grammar.</summary>
    public const string InvalidVariableNameCode = "renromex.environments.invalid_variable_name";

    /// <summary>The error code for two variables of one environment sharing a name.</summary>
    public const string VariableNameTakenCode = "renromex.environments.variable_name_taken";

    /// <summary>
    /// Each call builds a new Error. The three name refusals point at NameField, and the two
    /// variable refusals point at VariablesField.
    /// </summary>
    public static Error NameRequired() =>
        Name(NameRequiredCode, "The name of an environment is required.");

    public static Error NameTooLong(int maximum) =>
        Name(NameTooLongCode, $"The name of an environment has at most {maximum} characters.");

    /// <summary>
    /// The name shown is the one passed in, and NameRefusal passes it trimmed.
    /// </summary>
    public static Error NameTaken(string name) =>
        Name(NameTakenCode, $"Another environment of the collection is named '{name}'.");

    /// <summary>
    /// The bound in the message reads Variable.MaximumNameLength, so the text follows that
    /// constant: "1 to 100" while it is 100.
    /// </summary>
    public static Error InvalidVariableName(string name) =>
        Variables(InvalidVariableNameCode,
            $"The name of a variable has 1 to {Variable.MaximumNameLength} letters, digits, '_', '-' and '.', and '{name}' is not one.");

    public static Error VariableNameTaken(string name) =>
        Variables(VariableNameTakenCode, $"Another variable of the environment is named '{name}'.");

    /// <summary>
    /// Subjects holds a single field, which is what the dialogue uses to pick the pane for the
    /// error line.
    /// </summary>
    private static Error Name(string code, string message) =>
        new() { Code = code, Message = message, Subjects = [NameField] };

    private static Error Variables(string code, string message) =>
        new() { Code = code, Message = message, Subjects = [VariablesField] };
}
