/*
 * Holds the property names and fixed string values of the Postman environment JSON. The reader and
 * writer share these, so both use the same keys.
 */
namespace SylaZa.Infrastructure.Transfer;

internal static class PostmanEnvironmentFormat
{
    /// <summary>
    /// The UTF-8 byte order mark, which the reader strips before parsing.
    /// </summary>
    public static ReadOnlySpan<byte> Mark => [0xEF, 0xBB, 0xBF];

    public const string Name = "name";
    public const string Values = "values";
    public const string Key = "key";
    public const string Value = "value";
    public const string Type = "type";
    public const string Enabled = "enabled";
    public const string SecretType = "secret";
    public const string DefaultType = "default";
    public const string Scope = "_postman_variable_scope";
    public const string EnvironmentScope = "environment";
    public const string GlobalsScope = "globals";
}
