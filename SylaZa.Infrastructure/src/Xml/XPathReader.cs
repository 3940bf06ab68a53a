using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using SylaZa.Application.Assertions;

namespace SylaZa.Infrastructure.Xml;

/// <summary>
/// Evaluates XPath assertions on a parsed <see cref="XPathDocument"/>. The last document is kept,
/// so asserting on the same body again does not parse it again.
/// </summary>
public sealed class XPathReader : IXPathReader
{
    // No DTDs and no resolver: the document is untrusted input.
    private static readonly XmlReaderSettings Safe = new()
    {
        DtdProcessing = DtdProcessing.Prohibit,
        XmlResolver = null,
    };

    private readonly Lock _gate = new();
    private readonly Action _read;

    private Read? _last;

    public XPathReader() : this(() => { }) { }

    internal XPathReader(Action read)
    {
        // The action runs before every fresh parse and never on a cache hit, which lets a test
        // count parses.
        ArgumentNullException.ThrowIfNull(read);
        _read = read;
    }

    public XPathSelection Select(string document, string expression)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(expression);

        var read = ReadOf(document);
        if (read.Document is null)
        {
            return XPathSelection.NotXml;
        }

        try
        {
            var navigator = read.Document.CreateNavigator();

            // A QName in the expression, `soap:Fault`, selects nothing without the binding.
            var namespaces = new XmlNamespaceManager(navigator.NameTable);
            // Prefixes come from the document itself, so an expression can use the same prefixes
            // the response declares.
            foreach (var (prefix, uri) in read.Prefixes)
            {
                // A prefix the name table already binds, such as xml, keeps that binding; adding
                // it again would throw.
                if (namespaces.LookupNamespace(prefix) is not null)
                {
                    continue;
                }

                namespaces.AddNamespace(prefix, uri);
            }

            var compiled = XPathExpression.Compile(expression);
            compiled.SetContext(namespaces);
            return XPathSelection.Of(ValuesOf(navigator.Evaluate(compiled)));
        }
        catch (XPathException error)
        {
            // A malformed expression, or one naming a prefix nothing binds, comes back as an
            // invalid selection rather than an exception.
            return XPathSelection.Invalid(error.Message);
        }
    }

    /// <summary>
    /// One parse, however many selections the body is asserted on.
    /// </summary>
    private Read ReadOf(string document)
    {
        using (_gate.EnterScope())
        {
            var last = _last;
            // The cached parse is reused only for an equal body; the reference check skips the
            // character comparison when the same string comes back.
            if (last is not null && ReferenceEquals(last.Text, document) || last is not null && string.Equals(last.Text, document, StringComparison.Ordinal))
            {
                return last;
            }
        }

        // The parse runs outside the lock, so two callers with new bodies may both parse; the one
        // that stores last wins the cache.
        _read();
        Read read;
        try
        {
            using var text = new StringReader(document);
            using var reader = XmlReader.Create(text, Safe);
            var parsed = new XPathDocument(reader);

            read = new Read(document, parsed, PrefixesOf(parsed.CreateNavigator()));
        }
        catch (XmlException)
        {
            // A body that is not XML is cached too, with no document, so asking again answers
            // NotXml without a second parse.
            read = new Read(document, null, []);
        }

        using (_gate.EnterScope())
        {
            _last = read;
        }
        return read;
    }

    private static IReadOnlyList<(string Prefix, string Uri)> PrefixesOf(XPathNavigator root)
    {
        // Every prefix the document declares, on any element; the first binding of a prefix wins.
        var collected = new List<(string, string)>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Local scope per element means each declaration is seen once, on the element that makes
        // it, in document order.
        var elements = root.Select("//*");
        while (elements.MoveNext())
        {
            foreach (var (prefix, uri) in elements.Current.GetNamespacesInScope(XmlNamespaceScope.Local))
            {
                // The default namespace has an empty prefix and cannot be bound for XPath, so it
                // is skipped.
                if (prefix.Length > 0 && seen.Add(prefix))
                {
                    collected.Add((prefix, uri));
                }
            }
        }
        return collected;
    }

    private static IReadOnlyList<string> ValuesOf(object? evaluated) => evaluated switch
    {
        // A node-set: the string value of every node it holds.
        XPathNodeIterator nodes => [.. nodes.Cast<XPathNavigator>().Select(node => node.Value)],

        // Full double precision, so the value round-trips.
        double number => [number.ToString("R", CultureInfo.InvariantCulture)],

        bool flag => [flag ? "true" : "false"],

        // Any other result, a string, as it is.
        _ => [Convert.ToString(evaluated, CultureInfo.InvariantCulture) ?? string.Empty],
    };

    /// <summary>
    /// One parse of one body, with the prefixes it declares.
    /// </summary>
    private sealed record Read(string Text, XPathDocument? Document, IReadOnlyList<(string Prefix, string Uri)> Prefixes);
}
