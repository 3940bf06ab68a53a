namespace SylaZa.Contracts.GraphQl;

// Why an introspection outcome refuses to produce a schema.
public enum IntrospectionRefusalReason
{
    NotSent = 0,
    Failed = 1,
    /// <summary>
    /// Kept apart from Failed: the outcome yielded no schema, rather than failing.
    /// </summary>
    NoSchema = 2,
}
