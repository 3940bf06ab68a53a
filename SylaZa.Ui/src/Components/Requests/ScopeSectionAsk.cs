namespace SylaZa.Ui.Components.Requests;

/// <summary>One section asked for.</summary>
public sealed class ScopeSectionAsk {

    /// <summary>The section.</summary>
    public required string Section { get; init; }
}
