namespace SylaZa.Domain.Assertions;

/// <summary>What kind of rule a schema error broke.</summary>
public enum SchemaErrorKind
{
    Required,
    Type,
    Enum,
    Const,
    AdditionalProperty,
    Minimum,
    Maximum,
    MinLength,
    MaxLength,
    Pattern,
    /// <summary>
    /// The kind for a broken rule that none of the values above names.
    /// </summary>
    Other,
    Format,
    Bounds
}
