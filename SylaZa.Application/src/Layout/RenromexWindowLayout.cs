using Jalronor.Sdk.Desktop.Layout;

namespace SylaZa.Application.Layout;

/// <summary>The tool windows a collection has, told of to the layout, and the
/// size each comes in.</summary>
public static class RenromexWindowLayout
{
    /// <summary>The collection tool window's identifier.</summary>
    public const string Collection = "collection";

    /// <summary>The send history tool window's identifier.</summary>
    public const string History = "history";

    /// <summary>The Run tool window's identifier.</summary>
    public const string Run = "run";

    /// <summary>The Run tool window's measure as opened: two hundred and fifty pixels.</summary>
    public const int RunDefaultHeight = 250;

    /// <summary>The Response document's identifier.</summary>
    public const string Response = "response";

    /// <summary>The Request editor document's identifier.</summary>
    public const string Editor = "editor";

    /// <summary>The collection tool window's measure as opened: three hundred pixels.</summary>
    public const int CollectionDefaultWidth = 300;

    /// <summary>Tells the layout of the tool windows this application has, the
    /// Collection docked to the left at its measure, the History hidden there too,
    /// the Run hidden to the bottom, the Response and Editor beside one another.</summary>
    public static void Declare(WindowLayoutDefaults defaults)
    {
        ArgumentNullException.ThrowIfNull(defaults);

        // The History shares the Collection's left side and width but starts closed.
        defaults
            .ToolWindow(Collection, new ToolWindowPosition
            {
                Side = ToolWindowSide.Left, Size = CollectionDefaultWidth, IsOpen = true,
            })
            .ToolWindow(History, new ToolWindowPosition
            {
                Side = ToolWindowSide.Left, Size = CollectionDefaultWidth, IsOpen = false,
            })
            .ToolWindow(Run, new ToolWindowPosition
            {
                Side = ToolWindowSide.Bottom, Size = RunDefaultHeight, IsOpen = false,
            })
            .Split(Response, 0.5)
            .Split(Editor, 0.5);
    }

    /// <summary>The scope one collection is given to the layout under.</summary>
    public static string ScopeOf(Guid collection) => collection.ToString("D");
}
