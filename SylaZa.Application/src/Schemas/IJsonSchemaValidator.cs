using System.Collections.Generic;
using System.Text.Json;

namespace SylaZa.Application.Schemas
{
    /// <summary>Validates documents against a JSON Schema, and checks a schema itself.</summary>
    public interface IJsonSchemaValidator
    {
        /// <summary>What's wrong with a schema as a schema.</summary>
        SchemaFailure Inspect(string schema);

        /// <summary>The failures of a document against a schema.</summary>
        IReadOnlyList<SchemaFailure> Evaluate(string document, string schema);

        /// <summary>The schema held, for judging several documents against it.</summary>
        IHeldSchema Hold(string schema);
    }

    /// <summary>A schema held for judging several documents against it.</summary>
    public interface IHeldSchema
    {
        /// <summary>What's wrong with the schema as a schema.</summary>
        SchemaFailure Unusable { get; }

        /// <summary>The failures of a document against the schema.</summary>
        IReadOnlyList<SchemaFailure> Evaluate(JsonElement document);
    }
}
