/*
 * Names the kinds and severities of body schema diagnostics; a kind also labels each assertion
 * schema error, and stored numbers never change.
 */
namespace SylaZa.Contracts.Schemas;

public enum BodyDiagnosticKind
{
    Required = 0,
    Type = 1,
    Enum = 2,
    Const = 3,
    AdditionalProperty = 4,
    Minimum = 5,
    Maximum = 6,
    MinLength = 7,
    MaxLength = 8,
    Pattern = 9,
    Other = 10,
    SchemaNotJson = 11,
    InvalidSchema = 12,

    // Appended; the numbers above stay as stored.
    Format = 13,
    Bounds = 14,
}

public enum BodyDiagnosticSeverity
{
    Error = 0,
    Warning = 1,
}
