namespace SylaZa.Domain.GraphQl;

/// <summary>What one token is — a name, or a punctuator.</summary>
public enum GraphQlTokenKind
{
    /// <summary>
    /// Spread is the three-dot punctuator; Other is any token none of these name.
    /// </summary>
    Name,
    Dollar,
    Bang,
    ParenLeft,
    ParenRight,
    Spread,
    Colon,
    Equals,
    At,
    BracketLeft,
    BracketRight,
    BraceLeft,
    BraceRight,
    Other
}
