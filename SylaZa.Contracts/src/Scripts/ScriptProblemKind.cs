namespace SylaZa.Contracts.Scripts;

/// <summary>What kind of problem a script reports.</summary>
public enum ScriptProblemKind
{
    UnsupportedApi,

    SyntaxError,

    ScriptRunFailed,

    UnsupportedFeature,

    PreRequestFailed,

    PreRequestRefused,

    JarFailed,

    JarRefused,

    ScriptRejected,

    ScriptCancelled,
}

/// <summary>Which change to the request a refusal concerns.</summary>
public enum ScriptChangeRefusal
{
    Method,

    Address,

    Header,

    RemoveHeader,

    Body,

    UnmarkedVariableName,

    CookieMutation,

    NotSentForm,
}
