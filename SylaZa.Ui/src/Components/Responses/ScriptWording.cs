using SylaZa.Application.Scripts;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Scripts;
using SylaZa.Domain.Scripts;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Responses;

/// <summary>Scripting wording from keyed localized text and numeric facts.</summary>
public sealed class ScriptWording
{
    /// <summary>
    /// The key is built from the class and property names, so renaming either changes the resource
    /// key that translations must supply.
    /// </summary>
    private const string ScriptErrorKey = nameof(ScriptWording) + "_" + nameof(ScriptError);

    /// <summary>Initializes script wording.</summary>
    /// <param name="text">The shared localized text.</param>
    public ScriptWording(IStringLocalizer<ScriptWording> text)
    {
        ArgumentNullException.ThrowIfNull(text);
        Text = text;
    }

    private IStringLocalizer<ScriptWording> Text { get; }

    /// <summary>The fallback displayed when a test could not be named safely.</summary>
    public string ScriptError => Text[ScriptErrorKey];

    /// <summary>The displayed name of a test.</summary>
    /// <param name="test">The test.</param>
    /// <returns>A localized safe error name, otherwise its original literal name.</returns>
    public string NameOf(ScriptTestOutcome test)
    {
        var key = NameKeyOf(test);
        // A test name is shown literally unless it came from a script error; script code can
        // define any name, so that case shows only the fixed localized fallback.
        return key is null ? test.Name : Text[key];
    }

    /// <summary>Gets the localization key for a test defined by script code when it cannot be preserved literally.</summary>
    /// <param name="test">The test.</param>
    /// <returns>The key still required, otherwise null.</returns>
    public string? NameKeyOf(ScriptTestOutcome test)
    {
        ArgumentNullException.ThrowIfNull(test);
        return test.ScriptError ? ScriptErrorKey : null;
    }

    /// <summary>The displayed wording for a problem.</summary>
    /// <param name="problem">The problem.</param>
    /// <returns>Its localized wording, the supplied message if no mapping is known.</returns>
    public string Of(ScriptProblem problem)
    {
        ArgumentNullException.ThrowIfNull(problem);
        // Kinds with no mapping and no line fall back to the problem's own message, untranslated.
        return Saying(problem)?.In(Text) ?? problem.Message;
    }

    /// <summary>Space-separated problem keys that can still be required.</summary>
    /// <param name="problem">The problem.</param>
    public string? KeysOf(ScriptProblem problem)
    {
        ArgumentNullException.ThrowIfNull(problem);
        // Returns null when Saying has no mapping, so a caller can tell that no key is needed.
        return Said.KeysOf(Saying(problem));
    }

    /// <summary>
    /// The numbers are the limits quoted in the wording. A syntax problem with no known line is
    /// reported at line 1, and a thrown problem with a line wraps its inner wording in the at-line
    /// message, so keys compose: Unsupported at line 7 needs ScriptWording_ThrownAtLine and
    /// ScriptWording_Unsupported.
    /// </summary>
    private static Said? Saying(ScriptProblem problem) => problem.Kind switch
    {
        ScriptProblemKind.Syntax => new Said("ScriptWording_Syntax", problem.Line ?? 1, problem.Message),
        ScriptProblemKind.Timeout => new Said("ScriptWording_Timeout", ScriptRules.MaximumSeconds),
        ScriptProblemKind.SendingTimeout => new Said("ScriptWording_SendingTimeout", ScriptRules.MaximumSendingSeconds),
        ScriptProblemKind.Memory => new Said("ScriptWording_Memory", ScriptRules.MaximumMemoryMegabytes),
        ScriptProblemKind.Recursion => new Said("ScriptWording_Recursion", ScriptRules.MaximumRecursion),
        ScriptProblemKind.Unsupported when problem.Line is { } at => new Said("ScriptWording_ThrownAtLine", UnsupportedOf(problem), at),
        ScriptProblemKind.Unsupported => UnsupportedOf(problem),
        ScriptProblemKind.Refused when problem.Line is { } at => new Said("ScriptWording_ThrownAtLine", ChangeRefusalOf(problem), at),
        ScriptProblemKind.Refused => ChangeRefusalOf(problem),
        _ when problem.Line is { } at => new Said("ScriptWording_ThrownAtLine", problem.Message, at),
        _ => null,
    };

    /// <summary>
    /// An unnamed feature is passed as an empty string, so the format argument is never null.
    /// </summary>
    private static Said UnsupportedOf(ScriptProblem problem) => new("ScriptWording_Unsupported", problem.Feature ?? string.Empty);

    private static Said ChangeRefusalOf(ScriptProblem problem)
    {
        // The action is named, never the value supplied by the call: a request may carry a sensitive URL or other value.
        var action = problem.Subject ?? string.Empty;
        // The refusals about body, visualization or request count carry only their limit, not the
        // action, and any kind without a mapping falls to the no-request wording.
        return problem.Refusal switch
        {
            ScriptChangeRefusal.InvalidMethod => new Said("ScriptWording_Refusal_InvalidMethod", action),
            ScriptChangeRefusal.InvalidAddress => new Said("ScriptWording_Refusal_InvalidAddress", action),
            ScriptChangeRefusal.InvalidHeaderName => new Said("ScriptWording_Refusal_InvalidHeaderName", action),
            ScriptChangeRefusal.HeaderLineBreak => new Said("ScriptWording_Refusal_HeaderLineBreak", action),
            ScriptChangeRefusal.BodyTooLarge => new Said("ScriptWording_Refusal_BodyTooLarge", RequestLimits.BodyMaximumMegabytes),
            ScriptChangeRefusal.NotLatin1 => new Said("ScriptWording_Refusal_NotLatin1"),
            ScriptChangeRefusal.NotBase64 => new Said("ScriptWording_Refusal_NotBase64"),
            ScriptChangeRefusal.TooManyRequests => new Said("ScriptWording_Refusal_TooManyRequests", ScriptRules.MaximumSends),
            ScriptChangeRefusal.RequestNotFound => new Said("ScriptWording_Refusal_RequestNotFound", action),
            ScriptChangeRefusal.ChainTooDeep => new Said("ScriptWording_Refusal_ChainTooDeep", ScriptRules.MaximumChainDepth),
            ScriptChangeRefusal.SendFailed => new Said("ScriptWording_Refusal_SendFailed", action),
            ScriptChangeRefusal.RequestRefused => new Said("ScriptWording_Refusal_RequestRefused", action),
            ScriptChangeRefusal.ModuleNotAvailable => new Said("ScriptWording_Refusal_ModuleNotAvailable", action, string.Join(", ", ScriptModules.Available)),
            ScriptChangeRefusal.VisualizerBeforeResponse => new Said("ScriptWording_Refusal_VisualizerBeforeResponse"),
            ScriptChangeRefusal.VisualizationTooLarge => new Said("ScriptWording_Refusal_VisualizationTooLarge", ScriptRules.MaximumVisualizationMegabytes),
            _ => new Said("ScriptWording_Refusal_NoRequest"),
        };
    }

    /// <summary>The displayed wording of a refusal against a named origin, detail included.</summary>
    /// <param name="refusal">The refusal.</param>
    public string RefusalOf(ScriptRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);
        return RefusalSaying(refusal).In(Text);
    }

    /// <summary>Space-separated refusal keys that can still be required.</summary>
    /// <param name="refusal">The refusal.</param>
    public string? RefusalKeysOf(ScriptRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);
        return Said.KeysOf(RefusalSaying(refusal));
    }

    private static Said RefusalSaying(ScriptRefusal refusal)
    {
        var problem = refusal.Problem;
        // Folder and collection origins name the line themselves, so they take the bare detail;
        // any other origin reuses the full wording, which may itself carry the line.
        return (refusal.Origin.Kind, problem.Line) switch
        {
            (ScriptOriginKind.Folder, { } at) => new Said("ScriptWording_Refused_Folder_AtLine", refusal.Origin.FolderName, at, DetailOf(problem)),
            (ScriptOriginKind.Folder, null) => new Said("ScriptWording_Refused_Folder", refusal.Origin.FolderName, DetailOf(problem)),
            (ScriptOriginKind.Collection, { } at) => new Said("ScriptWording_Refused_Collection_AtLine", at, DetailOf(problem)),
            (ScriptOriginKind.Collection, null) => new Said("ScriptWording_Refused_Collection", DetailOf(problem)),
            _ => new Said("ScriptWording_Refused", Saying(problem) ?? (object)problem.Message),
        };
    }

    /// <summary>The displayed words naming the origin.</summary>
    /// <param name="origin">The origin.</param>
    public string OriginOf(ScriptOrigin origin)
    {
        ArgumentNullException.ThrowIfNull(origin);
        return origin.Kind switch
        {
            ScriptOriginKind.Collection => Text["ScriptWording_Origin_Collection"],
            ScriptOriginKind.Folder => Text["ScriptWording_Origin_Folder", origin.FolderName],
            _ => Text["ScriptWording_Origin_Request"],
        };
    }

    // The bare cause, for a refusal that already names its own line: never saying anywhere twice.
    private static object DetailOf(ScriptProblem problem) => problem.Kind switch
    {
        ScriptProblemKind.Syntax => new Said("ScriptWording_SyntaxDetail", problem.Message),
        ScriptProblemKind.Unsupported => UnsupportedOf(problem),
        ScriptProblemKind.Refused => ChangeRefusalOf(problem),
        ScriptProblemKind.Timeout or ScriptProblemKind.SendingTimeout
            or ScriptProblemKind.Memory or ScriptProblemKind.Recursion
            => Saying(problem) ?? (object)problem.Message,
        _ => problem.Message,
    };
}
