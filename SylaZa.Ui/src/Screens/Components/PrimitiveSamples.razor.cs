/*
 * Holds the state for a set of sample input primitives, with fields for the current toggles, text
 * and selections. The option lists are built from these fields, and their labels come from the
 * injected string localizer.
 */
using Jalronor.Sdk.Ui.Primitives.Inputs;
using SylaZa.Ui.Components.Overlays;
using SylaZa.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Components;

public partial class PrimitiveSamples
{
    private bool _collections = true;
    private bool _follow = true;
    private int _taken;
    private bool _environments;
    private bool _verify;
    private string _url = string.Empty;
    private string _invalid = string.Empty;
    private string _secret = "s3nh@";
    private string _method = "GET";
    private string _search = string.Empty;
    private string _language = "json";
    /// <summary>
    /// The N format gives 32 hex digits with no hyphens, so each instance gets its own anchor id.
    /// </summary>
    private readonly string _environmentAnchor = $"sample-environment-{Guid.NewGuid():N}";
    private string _environment = "production";
    private bool _choosingEnvironment;

    [Inject]
    private IStringLocalizer<ComponentsScreen> Text { get; set; } = default!;

    /// <summary>
    /// Built once and shared by all instances; each verb is both value and label, in listed order.
    /// </summary>
    private static IReadOnlyList<DropdownOption> Methods { get; } =
    [
        .. new[] { "GET", "POST", "PUT", "PATCH", "DELETE" }.Select(method => new DropdownOption { Value = method, Label = method }),
    ];

    /// <summary>
    /// Rebuilt on every read, so labels follow the localizer's current lookup.
    /// </summary>
    private IReadOnlyList<SegmentedOption> Languages =>
    [
        new SegmentedOption { Value = "none", Label = Text["Components_Segmented_None"] },
        new SegmentedOption { Value = "json", Label = Text["Components_Segmented_Json"] },
        new SegmentedOption { Value = "text", Label = Text["Components_Segmented_Text"] },
        new SegmentedOption { Value = "form", Label = Text["Components_Segmented_Form"] },
    ];

    /// <summary>
    /// Checked is worked out from _environment on each read; if it holds neither id, no line is
    /// checked.
    /// </summary>
    private IReadOnlyList<PopupLine> Environments =>
    [
        new PopupLine { Id = "production", Label = Text["Components_Header_Environment"], Checked = _environment == "production" },
        new PopupLine { Id = "staging", Label = Text["Components_Header_Staging"], Checked = _environment == "staging" },
    ];

    private void Took()
    {
        _taken++;
    }
}
