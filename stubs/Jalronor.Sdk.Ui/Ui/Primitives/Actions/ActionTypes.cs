// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Primitives.Actions;

/// <summary>How strongly a button asks to be taken.</summary>
public enum ButtonVariant
{
    Default,
    Primary,
    Ghost,
}

/// <summary>Where a tooltip shows beside what it describes.</summary>
public enum TooltipPlacement
{
    Above,
    Below,
}
