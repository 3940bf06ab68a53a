using SylaZa.Contracts.Scripts;

namespace SylaZa.Application.Scripts;

/// <summary>
/// Turns what the engine reports about a failed script into the problem it names.
/// </summary>
public static class ScriptProblems
{
    /// <summary>The problem one failure names: a refused change, an unsupported feature, or an ordinary script error.</summary>
    public static ScriptProblem Of(string message, string? feature, string? refusal, string? subject, int? line = null)
    {
        // Enum.TryParse also accepts numeric text, so the first character must be a letter;
        // IsDefined still rejects a combination of values that names no single refusal.
        if (Enum.TryParse<ScriptChangeRefusal>(refusal, ignoreCase: false, out var named) && Enum.IsDefined(named) && refusal is [var first, ..] && char.IsLetter(first))
        {
            return new ScriptProblem
            {
                Kind = ScriptProblemKind.Refused,
                Refusal = named,
                Subject = string.IsNullOrEmpty(subject) ? null : subject,
                Line = line,
            };
        }

        // A feature name outside the refused set falls through and the failure is reported as an
        // ordinary script error.
        if (feature is not null && ScriptPrelude.Unsupported.Contains(feature))
        {
            return new ScriptProblem { Kind = ScriptProblemKind.Unsupported, Feature = feature, Line = line };
        }

        // Message may be null from the engine; an empty string is reported instead.
        return new ScriptProblem { Kind = ScriptProblemKind.Thrown, Message = message ?? string.Empty, Line = line };
    }
}
