using SylaZa.Application.Assertions;
using Json.Path;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SylaZa.Infrastructure.Json;

/// <summary>
/// Reads a JsonPath query over a JSON document with JsonPath.Net, which evaluates the
/// standard query syntax — filters, negation, descendants and wildcards.
/// </summary>
public sealed class JsonPathReader : IJsonPathReader
{
	public bool TrySelect(JsonNode document, string path, out IReadOnlyList<JsonNode> matches)
	{
		ArgumentNullException.ThrowIfNull(path);

		// An unparsable path yields false with an empty list, so callers can tell a bad query from
		// one that matched nothing.
		if (!JsonPath.TryParse(path, out JsonPath? query) || query is null)
		{
			matches = Array.Empty<JsonNode>();
			return false;
		}

		List<JsonNode> selected = [];

		NodeList? found = query.Evaluate(document).Matches;

		// Evaluation can return no match list; an empty one stands in so a valid query without
		// matches returns true with no nodes.
		found ??= NodeListBuilder.Create([]);

		selected.AddRange(found.Select(match => match.Value));

		matches = selected.AsReadOnly();
		return true;
	}
}
