namespace SylaZa.Domain.Transfer;

/// <summary>Which dialect a specification read was.</summary>
public enum SpecificationFormat
{
    /// <summary>Swagger 2.0.</summary>
    Swagger20,

    /// <summary>OpenAPI 3.0.</summary>
    OpenApi30,

    /// <summary>OpenAPI 3.1.</summary>
    OpenApi31
}
