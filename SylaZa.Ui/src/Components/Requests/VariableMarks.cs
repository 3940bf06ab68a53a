using System.Runtime.CompilerServices;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

// \brief This class builds the marks one text field asks for and the registry each placeholder opens from it.
//
// \details Who supplies what rests in the scope and travels as the finding asks; this turns the finding into marks
// and names a found placeholder's value, origin, and override honestly. A placeholder the scope does not define is
// marked unknown rather than dangerous: its name is still the one that would travel, and a mark is a claim only
// about the user's own values.
public sealed class VariableMarks {
    private const string Dots = "••••••";

    private readonly DynamicVariableWording _wording;
    private readonly IDispatcher _dispatcher;

    /// <remarks>
    /// The scope is not held here; it arrives with each call to <see cref="Of"/>
    /// (<see cref="SylaZa.Contracts.Sending.VariablesInScope"/>).
    /// </remarks>
    public VariableMarks(IStringLocalizer<VariableMarks> text, DynamicVariableWording wording, IDispatcher dispatcher) {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(wording);
        ArgumentNullException.ThrowIfNull(dispatcher);

        Text = text;
        _wording = wording;
        _dispatcher = dispatcher;
    }

    private IStringLocalizer<VariableMarks> Text {get;}

    /// <summary>Of.</summary>
    /// \param scope Scope.
    /// \param manageEnvironments Manage environments.
    /// \returns result.
    public TextMarks Of(VariablesInScope? scope, EventCallback manageEnvironments) {
        // Without a scope nothing is marked and nothing is described.
        if(scope == null)
            return new TextMarks { Find = static (_, _) => Task.FromResult<IReadOnlyList<TextMark>>(Array.Empty<TextMark>()), Describe = static (_, _, _) => Task.FromResult<TextMarkDescription?>(null) };

        // The cache lives per Of call and is keyed by string identity, so entries go away once the
        // field's string is collected.
        ConditionalWeakTable<string, IReadOnlyList<TextMark>> found = new();

        return new TextMarks {
            Find = (text, cancellationToken) => FoundAsync(scope, text, found, cancellationToken),
            Describe = (mark, text, _) => Task.FromResult(Describe(scope, NameAt(mark, text), manageEnvironments))
        };
    }

    // A field is validated as its value moves, and a field's value is a string its owner holds rather than one every caller shares,
    // so the string is what carries it: a given string is found once, however many calls ask after it. The dispatcher
    // still decides the wording against its own scope; nothing of its answer is stored, only its ranges.
    private async Task<IReadOnlyList<TextMark>> FoundAsync(VariablesInScope scope, string text, ConditionalWeakTable<string, IReadOnlyList<TextMark>> found, CancellationToken cancellationToken) {
        // A cached string returns its earlier marks even if the scope's answer would now differ.
        if(found.TryGetValue(text, out IReadOnlyList<TextMark>? cached))
            return cached;

        IReadOnlyList<VariableFound> ranges = await _dispatcher.QueryAsync(new FindVariables(text, scope), cancellationToken).ConfigureAwait(false);

        TextMark[] marks = new TextMark[ranges.Count];

        for(int index = 0; index < marks.Length; index++) {
            VariableFound range = ranges[index];
            // Placeholders the scope doesn't define are toned Unknown, never dangerous.
            marks[index] = new TextMark {Start = range.Start, Length = range.Length, Tone = range.Known ? TextMarkTone.Variable : TextMarkTone.Unknown };
        }

        found.AddOrUpdate(text, marks);

        return marks;
    }

    // A mark's range is the dispatcher's, so the name is read back out of the same text rather than kept separately;
    // a text that has moved on underneath an open description names nothing, and describes nothing.
    private static string? NameAt(TextMark mark, string text) {
        // The text may have changed since the mark was made; a range past its end names nothing.
        if(mark.End > text.Length)
            return null;

        return VariableSubstitution.PlaceholdersIn(text.Substring(mark.Start, mark.Length)).FirstOrDefault()?.Name;
    }

    // The scope's precedence is the behaviour's, so the registry reads it back rather than asking for it again:
    // the same value the dispatcher substitutes is the one this claims, and a name defined nowhere claims nothing.
    private static ScopedVariable? VariableOf(VariablesInScope scope, string name) => scope.Variables.FirstOrDefault(variable => string.Equals(variable.Name, name, StringComparison.Ordinal));

    /// <summary>Dynamic of.</summary>
    /// \param scope Scope.
    /// \param name The name.
    /// \returns result.
    private static ScopedDynamicVariable? DynamicOf(VariablesInScope scope, string name) {
        // A dynamic name may carry arguments, as in "name(1)", and is looked up as "name".
        int arguments = name.IndexOf('(', StringComparison.Ordinal);
        string bare = arguments < 0 ? name : name[.. arguments];

        return scope.Dynamics.FirstOrDefault(variable => string.Equals(variable.Name, bare, StringComparison.Ordinal));
    }

    // Described as its finding (the figure advances with every send), not as the figure read now:
    // the user came to learn what the placeholder is, and which sending the current figure would
    // belong to is their own to decide.
    private TextMarkDescription Describe(VariablesInScope scope, string? name, EventCallback manageEnvironments) {
        // With no name the description is null despite the non-nullable return type, which Of
        // passes on as "no description".
        if(name == null)
            return null!;

        if(DynamicVariables.IsDynamic(name)) {
            ScopedDynamicVariable? dynamic = DynamicOf(scope, name);

            if(dynamic != null) {
                DynamicVariable variable = new() { Name = dynamic.Name, DescriptionKey = dynamic.DescriptionKey};

                return new TextMarkDescription {
                    Title = name,
                    Lines = [new TextMarkLine {Text = _wording.DescriptionOf(variable)}, new TextMarkLine {Text = Text["VariableMarks_WorkedOutWhenSent"]}]
                };
            }
        } else {
            ScopedVariable? variable = VariableOf(scope, name);

            if(variable != null) {
                // Secret values show only dots, never the value; anything else shows in monospace.
                List<TextMarkLine> lines = [variable.Secret ? new TextMarkLine { Text = Text["VariableMarks_Secret", Dots]} : new TextMarkLine { Text = variable.Value ?? string.Empty, Monospace = true}, new TextMarkLine {Text = SourceOf(variable.Source)}];

                // An override line is shown only when exactly one hidden source exists; zero or
                // several add nothing.
                if(variable.Hidden is [{} hidden])
                    lines.Add(new TextMarkLine {Text = OverrideOf(hidden)});

                return new TextMarkDescription {Title = name, Lines = lines};
            }
        }

        // Dynamic or ordinary names the scope lacks both fall through to "not defined" with a link
        // to manage environments.
        return new TextMarkDescription {
            Title = name,
            Lines = [new TextMarkLine { Text = Text["VariableMarks_NotDefined"]}],
            Action = new TextMarkAction {Label = Text["VariableMarks_ManageEnvironments"], OnClick = manageEnvironments}
        };
    }

    /// <summary>
    /// An unrecognised source kind reads as the collection.
    /// </summary>
    private string SourceOf(VariableSource source) => source.Kind switch {
        VariableSourceKind.Environment => Text["VariableMarks_Source_Environment", source.Name ?? string.Empty],
        VariableSourceKind.Folder => Text["VariableMarks_Source_Folder", source.Name ?? string.Empty],
        VariableSourceKind.Global => Text["VariableMarks_Source_Global"],

        _ => Text["VariableMarks_Source_Collection"]
    };

    private string OverrideOf(VariableSource hidden) => hidden.Kind switch {
        VariableSourceKind.Environment => Text["VariableMarks_Overrides_Environment", hidden.Name ?? string.Empty],
        VariableSourceKind.Folder => Text["VariableMarks_Overrides_Folder", hidden.Name ?? string.Empty],
        VariableSourceKind.Global => Text["VariableMarks_Overrides_Global"],

        _ => Text["VariableMarks_Overrides_Collection"]
    };
}
