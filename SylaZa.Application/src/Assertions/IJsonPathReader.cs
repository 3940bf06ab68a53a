using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace SylaZa.Application.Assertions
{
    /// <summary>Reads a document as JSON, where a body asserts against one reached by a JSONPath.</summary>
    public interface IJsonPathReader
    {
        /// <summary>What a JSONPath reaches in a document.</summary>
        bool TrySelect(JsonNode document, string path, out IReadOnlyList<JsonNode> matches);
    }
}
