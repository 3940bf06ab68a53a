namespace SylaZa.Ui.Components.Environments;

/// <summary>How a name is found for an environment: a new one, a copy of another, or one read from a file.</summary>
public enum EnvironmentNaming
{
    Added,
    Copy,
    Imported,
}
