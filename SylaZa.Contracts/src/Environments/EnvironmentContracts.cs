namespace SylaZa.Contracts.Environments;

// Outcome of inspecting a file for an offered environment.
public enum EnvironmentImportOutcome
{
    Imported = 0,
    NotAnEnvironment = 1,
    Unreadable = 2,
}

// Bounds shared by every host.
public static class EnvironmentLimits
{
    /// <summary>
    /// Equal to CollectionNameLimits.MaximumLength, but a separate constant; changing one leaves
    /// the other at 60.
    /// </summary>
    public const int NameMaximumLength = 60;

    public const int VariableNameMaximumLength = 100;

    // A description is documentation, never a secret.
    public const int VariableDescriptionMaximumLength = 500;
}

// Refusals the host's per-capability methods may answer with a result.
public enum EnvironmentRefusal
{
    NameRequired = 0,
    NameTooLong = 1,
    NameTaken = 2,
    InvalidVariableName = 3,
    VariableNameTaken = 4,
    NotFound = 5,
    SecretStoreRefused = 6,
}
