using System.Collections.Generic;

namespace SylaZa.Application.Assertions
{
    /// <summary>What an XPath selection yields: the node texts it matched, the error of a document that wouldn't parse, or that the document isn't XML.</summary>
    public sealed record XPathSelection
    {
        /// <summary>A selection that matched nodes — possibly none.</summary>
        public static XPathSelection Of(IReadOnlyList<string> values) =>
            new() { Xml = true, Values = values };

        /// <summary>A document that wouldn't parse as XML.</summary>
        public static XPathSelection Invalid(string error) => new() { Xml = true, Error = error };

        /// <summary>A document that isn't XML.</summary>
        public static XPathSelection NotXml { get; } = new() { Xml = false };

        /// <summary>Whether the document was read as XML.</summary>
        public required bool Xml { get; init; }

        /// <summary>The message to show, where the document wouldn't parse.</summary>
        public string? Error { get; init; }

        /// <summary>What the selection matched.</summary>
        public IReadOnlyList<string> Values { get; init; } = [];
    }

    /// <summary>Reads a document as XML, where a body asserts what an XPath selects in it.</summary>
    public interface IXPathReader
    {
        /// <summary>What the XPath expression selects in a document.</summary>
        XPathSelection Select(string document, string expression);
    }
}
