/*
 * Turns query text into domain models of operations, fragments, selections, arguments and
 * directives, and into a flat token list, each behind a single-entry cache. Read checks its cache
 * under the lock, parses outside it, and maps the syntax tree top-down through OperationOf and
 * FragmentOf, then SelectionsOf, DirectivesOf, ArgumentsOf and VariablesIn, each turning a missing
 * child collection into an empty list. Tokens keeps the earlier tokens that end before the first
 * changed character and lexes onward from there with Lexed. Each cache holds only the latest text,
 * so alternating between two texts recomputes every time.
 */
using SylaZa.Application.GraphQl;
using SylaZa.Domain.GraphQl;
using GraphQLParser;
using GraphQLParser.AST;
using GraphQLParser.Exceptions;

namespace SylaZa.Infrastructure.GraphQl;

/// <summary>
/// Reads one document of query text into its operations and fragments, with
/// the spans of names, variables, arguments and directives. A document the
/// parser rejects yields the offset and description of the syntax error.
/// The text is also split into tokens for highlighting. The last text read
/// and the last text lexed are remembered, so repeated questions about the
/// same text pay for the work only once.
/// </summary>
public sealed class GraphQlReader : IGraphQlReader
{
    /// <summary>
    /// Guards only the reads and writes of the two cache fields; parsing and lexing run outside it,
    /// so two threads may both do the work for the same text and the later store wins.
    /// </summary>
    private readonly Lock _gate = new();
    /// <summary>
    /// Only comments are dropped, so nodes keep the locations that SpanOf reads.
    /// </summary>
    private static readonly ParserOptions WithLocations = new() { Ignore = IgnoreOptions.Comments };
    /// <summary>
    /// Hit only when the new text is ordinally equal to the stored text.
    /// </summary>
    private (string Text, GraphQlReading Reading)? _read;
    private (string Text, GraphQlToken[] Tokens)? _lexed;

    /// <summary>
    /// The reading of <paramref name="text"/>.
    /// </summary>
    public GraphQlReading Read(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // The reading is cached, so equal texts get the same reading instance.
        using (_gate.EnterScope())
            if (_read is { } last && string.Equals(last.Text, text, StringComparison.Ordinal))
                return last.Reading;

        // Parsing happens outside the lock so a long parse does not block other callers.
        var reading = Parsed(text);
        using (_gate.EnterScope())
            _read = (text, reading);
        return reading;
    }

    /// <summary>Every token of <paramref name="text"/> but a trailing unfinished one.</summary>
    public IReadOnlyList<GraphQlToken> Tokens(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        (string Text, GraphQlToken[] Tokens)? lexed;
        // The tuple is copied under the lock so its text and tokens always come from the same
        // store.
        using (_gate.EnterScope())
            lexed = _lexed;
        if (lexed is { } last && string.Equals(last.Text, text, StringComparison.Ordinal))
            return last.Tokens;

        // Consecutive keystrokes lex alike from the untouched front on: keep
        // that prefix and lex the rest (a token inside the edited run may
        // cross it, so only tokens before it survive). A truncated lex never
        // serves past the text it was cut from.
        var tokens = new List<GraphQlToken>();
        var from = 0;
        if (lexed is { } prior)
        {
            // Example: prior "query { a }" and new "query { ab }" share 9 characters, so "query"
            // (0–5) and "{" (6–7) are kept, and "a" (8–9) is dropped because it ends at the
            // boundary and the edit extends it into "ab".
            var shared = text.AsSpan().CommonPrefixLength(prior.Text.AsSpan());
            foreach (var token in prior.Tokens)
            {
                // Tokens are in text order, so the first one that reaches the shared prefix ends
                // the reuse.
                if (token.Span.End >= shared)
                    break;
                tokens.Add(token);
                // Lexing resumes at the end of the last kept token; whitespace after it is skipped
                // by the lexer.
                from = token.Span.End;
            }
        }

        var result = Lexed(text, from, tokens);
        using (_gate.EnterScope())
            _lexed = (text, result);
        return result;
    }

    private static GraphQlReading Parsed(string text)
    {
        try
        {
            var document = Parser.Parse(text, WithLocations);
            return new GraphQlReading
            {
                Document = new GraphQlDocument
                {
                    Operations = [.. document.Definitions.OfType<GraphQLOperationDefinition>().Select(OperationOf)],
                    Fragments = [.. document.Definitions.OfType<GraphQLFragmentDefinition>().Select(FragmentOf)],
                },
            };
        }
        catch (GraphQLParserException e)
        {
            // The parser reports a line and column, which OffsetOf turns back into a character
            // offset for the caller.
            return new GraphQlReading { Error = new GraphQlSyntaxError { Offset = OffsetOf(text, e.Location), Message = e.Description } };
        }
    }

    private static GraphQlToken[] Lexed(string text, int at, List<GraphQlToken> tokens)
    {
        try
        {
            while (true)
            {
                var token = Lexer.Lex(text, at);
                // Stops at end of input, or at a non-comment token that does not move past the
                // current position, so the loop cannot repeat the same token.
                if (token.Kind == TokenKind.EOF || token.End <= at && token.Kind != TokenKind.COMMENT)
                    break;
                // The position advances before the filter below, so comments are stepped over
                // without being kept.
                at = token.End;
                if (token.Kind != TokenKind.COMMENT)
                    tokens.Add(new GraphQlToken { Kind = KindOf(token.Kind), Value = (string)token.Value, Span = new GraphQlSpan(token.Start, token.End) });
            }
        }
        catch (GraphQLParserException)
        {
            // The terminator just past an unfinished trailing token may not lex yet.
        }
        // After a lex error the tokens gathered before it are still returned, which is how a
        // trailing unfinished token is left out; an error earlier in the text cuts off everything
        // after it as well. The list is copied so the cached array is separate from it.
        return [.. tokens];
    }

    /// <summary>
    /// Token kinds not named here, such as strings and numbers, all become Other.
    /// </summary>
    private static GraphQlTokenKind KindOf(TokenKind kind) => kind switch
    {
        TokenKind.NAME => GraphQlTokenKind.Name,
        TokenKind.DOLLAR => GraphQlTokenKind.Dollar,
        TokenKind.BANG => GraphQlTokenKind.Bang,
        TokenKind.PAREN_L => GraphQlTokenKind.ParenLeft,
        TokenKind.PAREN_R => GraphQlTokenKind.ParenRight,
        TokenKind.SPREAD => GraphQlTokenKind.Spread,
        TokenKind.COLON => GraphQlTokenKind.Colon,
        TokenKind.EQUALS => GraphQlTokenKind.Equals,
        TokenKind.AT => GraphQlTokenKind.At,
        TokenKind.BRACKET_L => GraphQlTokenKind.BracketLeft,
        TokenKind.BRACKET_R => GraphQlTokenKind.BracketRight,
        TokenKind.BRACE_L => GraphQlTokenKind.BraceLeft,
        TokenKind.BRACE_R => GraphQlTokenKind.BraceRight,
        _ => GraphQlTokenKind.Other,
    };

    private static int OffsetOf(string text, Location location)
    {
        var offset = 0;
        for (var line = 1; line < location.Line && offset < text.Length; line++)
        {
            var lineEnd = text.IndexOf('\n', offset);
            if (lineEnd < 0)
                return text.Length;
            offset = lineEnd + 1;
        }
        return Math.Min(offset + Math.Max(location.Column - 1, 0), text.Length);
    }

    /// <summary>
    /// Any operation type other than mutation or subscription is recorded as a query.
    /// </summary>
    private static GraphQlOperation OperationOf(GraphQLOperationDefinition operation) => new()
    {
        Kind = operation.Operation switch
        {
            OperationType.Mutation => GraphQlOperationKind.Mutation,
            OperationType.Subscription => GraphQlOperationKind.Subscription,
            _ => GraphQlOperationKind.Query,
        },
        Variables = [.. (operation.Variables?.Items ?? []).Select(VariableOf)],
        Directives = DirectivesOf(operation.Directives),
        Selections = SelectionsOf(operation.SelectionSet),
    };

    /// <summary>
    /// The type-condition span covers the type name only, not the "on" keyword.
    /// </summary>
    private static GraphQlFragment FragmentOf(GraphQLFragmentDefinition fragment) => new()
    {
        Name = (string)fragment.FragmentName.Name.Value,
        TypeCondition = (string)fragment.TypeCondition.Type.Name.Value,
        TypeConditionSpan = SpanOf(fragment.TypeCondition.Type.Name),
        Directives = DirectivesOf(fragment.Directives),
        Selections = SelectionsOf(fragment.SelectionSet),
    };

    /// <summary>
    /// The span is that of the whole variable node, so it covers the "$" as well as the name.
    /// </summary>
    private static GraphQlVariableDefinition VariableOf(GraphQLVariableDefinition variable) => new()
    {
        Name = (string)variable.Variable.Name.Value,
        Type = Written(variable.Type),
        Span = SpanOf(variable.Variable),
    };

    /// <summary>
    /// Rebuilds the type from the tree, so source spacing is not kept. Example: [Int!]! nests as
    /// non-null of list of non-null Int and comes out as "[Int!]!".
    /// </summary>
    private static string Written(GraphQLType type) => type switch
    {
        GraphQLNonNullType nonNull => Written(nonNull.Type) + "!",
        GraphQLListType list => "[" + Written(list.Type) + "]",
        GraphQLNamedType named => (string)named.Name.Value,
        _ => string.Empty
    };

    /// <summary>
    /// Selection kinds that SelectionOf does not know come back null and are filtered out here.
    /// </summary>
    private static IReadOnlyList<GraphQlSelection> SelectionsOf(GraphQLSelectionSet? set) =>
        [.. (set?.Selections ?? []).Select(SelectionOf).OfType<GraphQlSelection>()];

    /// <summary>
    /// A field with no selection set keeps null Selections, which is kept apart from an empty list.
    /// An inline fragment without a type condition has no name, and its span is the first three
    /// characters of the node, where its "..." stands.
    /// </summary>
    private static GraphQlSelection? SelectionOf(ASTNode node) => node switch
    {
        GraphQLField field => new GraphQlSelection
        {
            Kind = GraphQlSelectionKind.Field,
            Name = (string)field.Name.Value,
            Span = SpanOf(field.Name),
            Arguments = ArgumentsOf(field.Arguments?.Items),
            Directives = DirectivesOf(field.Directives),
            Selections = field.SelectionSet is { } set ? SelectionsOf(set) : null,
        },
        GraphQLFragmentSpread spread => new GraphQlSelection
        {
            Kind = GraphQlSelectionKind.FragmentSpread,
            Name = (string)spread.FragmentName.Name.Value,
            Span = SpanOf(spread.FragmentName.Name),
            Directives = DirectivesOf(spread.Directives),
        },
        GraphQLInlineFragment inline => new GraphQlSelection
        {
            Kind = GraphQlSelectionKind.InlineFragment,
            Name = inline.TypeCondition is { } condition ? (string)condition.Type.Name.Value : null,
            Span = inline.TypeCondition is { } condition2 ? SpanOf(condition2.Type.Name) : new GraphQlSpan(inline.Location.Start, inline.Location.Start + 3),
            Directives = DirectivesOf(inline.Directives),
            Selections = SelectionsOf(inline.SelectionSet),
        },
        _ => null
    };

    /// <summary>
    /// A missing directive list yields an empty list.
    /// </summary>
    private static IReadOnlyList<GraphQlDirectiveNode> DirectivesOf(GraphQLDirectives? directives) =>
        [.. (directives?.Items ?? []).Select(directive => new GraphQlDirectiveNode
        {
            Name = (string)directive.Name.Value,
            Span = SpanOf(directive.Name),
            Arguments = ArgumentsOf(directive.Arguments?.Items),
        })];

    private static IReadOnlyList<GraphQlArgumentNode> ArgumentsOf(IEnumerable<GraphQLArgument>? arguments) =>
        [.. (arguments ?? []).Select(argument => new GraphQlArgumentNode
        {
            Name = (string)argument.Name.Value,
            Span = SpanOf(argument.Name),
            Variables = [.. VariablesIn(argument.Value)],
        })];

    /// <summary>
    /// Walks lists and object fields depth-first in source order; other values add nothing.
    /// Example: {a: [$x, 1], b: $y} yields $x then $y.
    /// </summary>
    private static IEnumerable<GraphQlVariableUse> VariablesIn(GraphQLValue value) => value switch
    {
        GraphQLVariable variable => [new GraphQlVariableUse { Name = (string)variable.Name.Value, Span = SpanOf(variable) }],
        GraphQLListValue list => (list.Values ?? []).SelectMany(VariablesIn),
        GraphQLObjectValue obj => (obj.Fields ?? []).SelectMany(field => VariablesIn(field.Value)),
        _ => [],
    };

    /// <summary>
    /// Uses the start and end offsets the parser records for the node.
    /// </summary>
    private static GraphQlSpan SpanOf(ASTNode node) => new(node.Location.Start, node.Location.End);
}
