// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>How a search typed into a field is paced.</summary>
public static class OptionSearch
{
    /// <summary>The pause in typing after which the search runs.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(300);
}
