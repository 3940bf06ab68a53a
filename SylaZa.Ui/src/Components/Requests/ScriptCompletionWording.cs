using SylaZa.Contracts.Scripts;
using Jalronor.Sdk.Ui.Components.Editor;

namespace SylaZa.Ui.Components.Requests;

// \brief This class maps the contract's completion payload to the editor's completion component shape.
internal static class ScriptCompletionWording {
    /// <summary>Of.</summary>
    /// \param completion Completion.
    /// \returns result.
    public static CodeCompletion Of(ScriptCompletion completion) {
        // Each member is offered under its name and inserts that same name; the call shape appears
        // only as the detail text.
        CodeCompletionOption[] options = new CodeCompletionOption[completion.Members.Count];

        for(int index = 0; index < options.Length; index++) {
            ScriptMember member = completion.Members[index];
            options[index] = new CodeCompletionOption {Label = member.Name, Insert = member.Name, Detail = member.Call };
        }

        // The completion position is passed through unchanged, so the editor anchors the options
        // where the contract placed them.
        return new CodeCompletion {Line = completion.Line, Column = completion.Column, Options = options };
    }
}
