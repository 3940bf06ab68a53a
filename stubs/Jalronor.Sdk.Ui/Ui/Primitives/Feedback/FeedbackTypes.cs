// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Primitives.Feedback;

/// <summary>What a hint line says about what is filled in.</summary>
public enum HintStatus
{
    None,
    Warning,
    Error,
}

/// <summary>A project's colour family.</summary>
public enum ProjectColor
{
    Amber,
    Rust,
    Olive,
    Grass,
    Ocean,
    Sky,
    Cobalt,
    Violet,
    Plum,
}

/// <summary>The step of size of a project icon.</summary>
public enum ProjectIconSize
{
    Small,
    Large,
}
