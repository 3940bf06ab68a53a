// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Components.Editor;

/// <summary>The language a code editor colours and checks.</summary>
public enum CodeLanguage
{
    Text,
    Json,
    Xml,
    Html,
    JavaScript,
    GraphQl,
}

/// <summary>A code editor's text and a place in it (line and column from 1).</summary>
public sealed record CodeLocation(string Text, int Line, int Column);

/// <summary>What may be typed at a place.</summary>
public sealed record CodeCompletion
{
    public required int Line { get; init; }
    public required int Column { get; init; }
    public required IReadOnlyList<CodeCompletionOption> Options { get; init; }
}

/// <summary>One completion choice.</summary>
public sealed record CodeCompletionOption
{
    public required string Label { get; init; }
    public required string Insert { get; init; }
    public string? Detail { get; init; }
    public bool IsValue { get; init; }
}

/// <summary>A problem found in a code editor's text.</summary>
public sealed record CodeProblem
{
    public required int Line { get; init; }
    public required int Column { get; init; }
    public int EndLine { get; init; }
    public int EndColumn { get; init; }
    public required string Message { get; init; }
    public CodeProblemSeverity Severity { get; init; }
}

/// <summary>How bad a code problem is.</summary>
public enum CodeProblemSeverity
{
    Error,
    Warning,
}
