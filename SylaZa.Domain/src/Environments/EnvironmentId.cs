using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Domain.Environments;

/// <summary>
/// The identity of an <see cref="ApiEnvironment"/>, written in its canonical form.
/// </summary>
/// <param name="Value">The identifier's value.</param>
public readonly record struct EnvironmentId(Guid Value) : IIdentifier<EnvironmentId>, IParsable<EnvironmentId>
{
    /// <inheritdoc />
    public override string ToString() => Identifier.ToCanonicalString(this);

    /// <inheritdoc />
    public static EnvironmentId Parse(string s, IFormatProvider? provider) =>
        Identifier.Parse<EnvironmentId>(s);

    /// <inheritdoc />
    public static bool TryParse(string? s, IFormatProvider? provider, out EnvironmentId result) =>
        Identifier.TryParse<EnvironmentId>(s, out result);
}
