namespace SylaZa.Contracts.GraphQl;

// What is wrong with a GraphQL document checked against a schema.
public enum GraphQlProblemKind
{
    Syntax = 0,
    UnknownField = 1,
    UnknownArgument = 2,
    MissingArgument = 3,
    /// <summary>
    /// A leaf field, of scalar or enum type, given a selection set. MissingSelection is the reverse
    /// case.
    /// </summary>
    SelectionOnLeaf = 4,
    MissingSelection = 5,
    IncompatibleFragment = 6,
    UndeclaredVariable = 7,
    Deprecated = 8,
    UnknownType = 9,
    UnknownFragment = 10,
}

// What a completion suggestion offers.
public enum GraphQlSuggestionKind
{
    Field = 0,
    Argument = 1,
    Value = 2,
    Type = 3,
    Variable = 4,
}
