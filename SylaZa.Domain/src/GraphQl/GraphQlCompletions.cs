/*
 * Suggests GraphQL completions at a caret position by replaying the tokens before it through a
 * small state machine instead of a parse tree. `At` first checks that the caret sits in blank text
 * or at the end of a partial name. It then feeds the remaining tokens to `Reading`, which keeps a
 * stack of delimiter frames: selection sets, argument lists, variable definitions, input objects
 * and lists. The top frame, together with the last token read, decides which schema fields,
 * arguments, types, values or declared variables are offered.
 */
namespace SylaZa.Domain.GraphQl;

public static class GraphQlCompletions
{
    /// <summary>
    /// These words start an operation only at the top level, and only when the token before them is
    /// not itself a name.
    /// </summary>
    private static readonly string[] OperationKeywords = { "query", "mutation", "subscription" };

    /// <summary>
    /// Returns null when the caret is inside a token, comes after non-blank text, or has nothing to
    /// offer. For example, with "{ us" and the caret at 4, the name "us" (2..4) is the partial
    /// word, so only "{" is replayed, the root query fields are offered, and Start is 2.
    /// </summary>
    public static GraphQlCompletion? At(
        string text,
        IReadOnlyList<GraphQlToken> tokens,
        int caret,
        GraphQlSchema schema)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(tokens);
        ArgumentNullException.ThrowIfNull(schema);

        // Only tokens that begin before the caret shape the context; anything after it is ignored.
        List<GraphQlToken> through = tokens.Where(token => token.Span.Start < caret).ToList();
        GraphQlToken? last = through.LastOrDefault();
        // A token that ends past the caret means the caret is inside it. Non-blank text between
        // the last token and the caret means the tokens no longer describe what precedes the
        // caret.
        if (last is not null && last.Span.End > caret ||
            !Blank(text, last?.Span.End ?? 0, caret))
        {
            return null;
        }

        // A name ending exactly at the caret is the word being typed, so it becomes the span the
        // chosen option replaces.
        GraphQlToken? replace = last is { Kind: GraphQlTokenKind.Name } partial && partial.Span.End == caret
            ? partial
            : null;
        if (replace is not null)
        {
            // The partial word is dropped so the reader's state reflects the position before that
            // word rather than treating it as a finished field or argument name.
            through.RemoveAt(through.Count - 1);
        }

        IReadOnlyList<GraphQlCompletionOption> options = new Reading(schema).Through(through).Options();
        return options.Count == 0
            ? null
            : new GraphQlCompletion { Start = replace?.Span.Start ?? caret, Options = options };
    }

    // Definitions in parentheses are the only names the client can reference before execution. Object shapes
    // beneath field selections or input objects may use the same `name: type` spelling, so they stay behind.
    public static IReadOnlyList<GraphQlVariableDefinition> DeclaredVariables(IReadOnlyList<GraphQlToken> tokens)
    {
        ArgumentNullException.ThrowIfNull(tokens);

        var variables = new List<GraphQlVariableDefinition>();
        // Depth of open braces; only parentheses at depth zero, outside any selection set, switch
        // definition mode on or off.
        int braces = 0;
        bool definition = false;
        for (int i = 0; i < tokens.Count; i++)
        {
            GraphQlToken token = tokens[i];
            switch (token.Kind)
            {
                case GraphQlTokenKind.ParenLeft when braces == 0:
                    definition = true;
                    break;
                case GraphQlTokenKind.ParenRight when braces == 0:
                    definition = false;
                    break;
                case GraphQlTokenKind.BraceLeft:
                    braces++;
                    break;
                case GraphQlTokenKind.BraceRight:
                    braces--;
                    break;
                case GraphQlTokenKind.Dollar when definition &&
                                                  i + 2 < tokens.Count && tokens[i + 1].Kind == GraphQlTokenKind.Name &&
                                                  tokens[i + 2].Kind == GraphQlTokenKind.Colon:
                {
                    string name = tokens[i + 1].Value;
                    // The type is rebuilt from the tokens that follow, so `$ids: [ID!]!` yields
                    // "[ID!]!"; a default value or directive ends it.
                    string type = string.Concat(tokens.Skip(i + 3)
                        .TakeWhile(part => part.Kind is GraphQlTokenKind.Name or GraphQlTokenKind.Bang or
                            GraphQlTokenKind.BracketLeft or GraphQlTokenKind.BracketRight)
                        .Select(part => part.Value));
                    // When a name is declared twice, only the first declaration is kept.
                    if (!variables.Any(variable => variable.Name == name))
                    {
                        variables.Add(new GraphQlVariableDefinition
                        {
                            Name = name,
                            Type = type,
                            Span = new GraphQlSpan(token.Span.Start, tokens[i + 1].Span.End),
                        });
                    }

                    break;
                }
            }
        }

        return variables;
    }

    /// <summary>
    /// Treats whitespace, commas, a byte-order mark and whole `#` comments as blank. A `#` comment
    /// runs to the next line break.
    /// </summary>
    private static bool Blank(string text, int from, int to)
    {
        var inComment = false;
        for (int i = from; i < to && i < text.Length; i++)
        {
            char character = text[i];
            if (character is '\n' or '\r')
            {
                inComment = false;
                continue;
            }

            if (character == '#')
            {
                inComment = true;
                continue;
            }

            if (!inComment && !char.IsWhiteSpace(character) && character is not ',' and not '\uFEFF')
            {
                return false;
            }
        }

        // A caret still inside a comment counts as not blank, so no completion is offered there.
        return !inComment;
    }

    private enum FrameKind
    {
        Selection,
        Arguments,
        Variables,
        Object,
        List,
    }

    // A delimiter frame records what the token means before its contents arrive. Field arguments and directive
    // arguments share frames, but the latest field or directive name disambiguates them without parser nodes.
    private sealed class Frame
    {
        public required FrameKind Kind { get; init; }
        public GraphQlNamedType? Type { get; init; }
        public IReadOnlyList<GraphQlInputValue> Arguments { get; init; } = Array.Empty<GraphQlInputValue>();
        public GraphQlTypeReference? Item { get; init; }

        /// <summary>
        /// The argument or input field whose name was read last, used to type the value that
        /// follows its colon.
        /// </summary>
        public GraphQlInputValue? Current { get; set; }
        /// <summary>
        /// True after a colon, while a value (or, in variable definitions, a type) is expected
        /// rather than a name.
        /// </summary>
        public bool ValueNext { get; set; }
        /// <summary>
        /// The field named last in this selection set, which a following "(" or "{" relies on.
        /// </summary>
        public GraphQlField? Field { get; set; }
    }

    private sealed class Reading
    {
        private GraphQlSchema schema;
        private readonly Stack<Frame> _frames = new();
        private readonly List<GraphQlVariableDefinition> _declared = new();
        /// <summary>
        /// The last token already read; during `Read` it is the token before the one being handled.
        /// </summary>
        private GraphQlToken? _previous;
        /// <summary>
        /// Root type chosen by an operation keyword, held until the operation's "{" opens.
        /// </summary>
        private GraphQlNamedType? _root;
        /// <summary>
        /// Type named after `on`, held until the fragment's "{" uses it.
        /// </summary>
        private GraphQlNamedType? _on;
        /// <summary>
        /// A directive named after `@`, waiting for its "(" so its arguments are used instead of
        /// the field's.
        /// </summary>
        private GraphQlDirective? _directive;

        public Reading(GraphQlSchema schema) => this.schema = schema;

        public Reading Through(IReadOnlyList<GraphQlToken> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                // The following token is passed in so that a name can be recognised as an alias
                // before its colon is read.
                Read(tokens[i], i + 1 < tokens.Count ? tokens[i + 1] : null);
                _previous = tokens[i];
            }

            // Declarations sit before their operation body, so this intentionally ignores lexical frame position:
            // completing a body must also suggest definitions that the parser saw earlier in the document.
            _declared.AddRange(DeclaredVariables(tokens));
            return this;
        }

        public IReadOnlyList<GraphQlCompletionOption> Options()
        {
            Frame? frame = _frames.Count > 0 ? _frames.Peek() : null;
            // After `$` the dollar sign is already written, so variables are offered without it.
            // Inside a definition list a new name is being invented, so nothing is offered.
            if (_previous?.Kind == GraphQlTokenKind.Dollar)
            {
                return frame?.Kind == FrameKind.Variables
                    ? Array.Empty<GraphQlCompletionOption>()
                    : [.. _declared.Select(variable => Variable(variable, variable.Name))];
            }

            if (_previous is { Kind: GraphQlTokenKind.Name, Value: "on" })
            {
                return [.. schema.Types
                    .Where(type => type.IsComposite && !type.IsIntrospection)
                    .Select(TypeOption)];
            }

            return frame?.Kind switch
            {
                FrameKind.Selection when _previous?.Kind is GraphQlTokenKind.Spread or GraphQlTokenKind.At ||
                    frame.Type?.Kind is not (GraphQlTypeKind.Object or GraphQlTypeKind.Interface) =>
                    Array.Empty<GraphQlCompletionOption>(),
                FrameKind.Selection => [.. frame.Type!.Fields.Select(FieldOption)],
                FrameKind.Arguments when !frame.ValueNext => [.. frame.Arguments.Select(argument => InputOption(argument, GraphQlCompletionKind.Argument))],
                FrameKind.Arguments => Values(frame.Current?.Type),
                FrameKind.Object when !frame.ValueNext => [.. (frame.Type?.InputFields ?? Array.Empty<GraphQlInputValue>()).Select(field => InputOption(field, GraphQlCompletionKind.Field))],
                FrameKind.Object => Values(frame.Current?.Type),
                FrameKind.List => Values(frame.Item),
                FrameKind.Variables when frame.ValueNext =>
                    [.. schema.Types.Where(type => type.IsInput && !type.IsIntrospection).Select(TypeOption)],
                _ => Array.Empty<GraphQlCompletionOption>(),
            };
        }

        private void Read(GraphQlToken token, GraphQlToken? next)
        {
            // Argument, input object and list frames share one value reader; selection and
            // variable-definition frames have their own.
            Frame? frame = _frames.Count > 0 ? _frames.Peek() : null;
            switch (frame?.Kind)
            {
                case FrameKind.Selection:
                    InASelection(frame, token, next);
                    break;
                case FrameKind.Variables:
                    InTheVariables(frame, token);
                    break;
                case null:
                    AtTheTop(token);
                    break;
                default:
                    InAValue(frame, token);
                    break;
            }
        }

        private void AtTheTop(GraphQlToken token)
        {
            switch (token.Kind)
            {
                case GraphQlTokenKind.Name when
                    Array.IndexOf(OperationKeywords, token.Value) >= 0 && _previous?.Kind != GraphQlTokenKind.Name:
                {
                    _root = schema.RootOf(token.Value switch
                    {
                        "mutation" => GraphQlOperationKind.Mutation,
                        "subscription" => GraphQlOperationKind.Subscription,
                        _ => GraphQlOperationKind.Query,
                    });
                    _on = null;
                    break;
                }
                case GraphQlTokenKind.Name when _previous is { Kind: GraphQlTokenKind.Name, Value: "on" }:
                    _on = schema.Type(token.Value);
                    break;
                // Parentheses right after a type condition do not open variable definitions.
                case GraphQlTokenKind.ParenLeft when _on is null:
                    _frames.Push(new Frame { Kind = FrameKind.Variables });
                    break;
                case GraphQlTokenKind.BraceLeft:
                    _frames.Push(new Frame
                    {
                        Kind = FrameKind.Selection,
                        Type = _on ?? _root ?? schema.RootOf(GraphQlOperationKind.Query),
                    });
                    _on = null;
                    _root = null;
                    break;
            }
        }

        private void InASelection(Frame frame, GraphQlToken token, GraphQlToken? next)
        {
            switch (token.Kind)
            {
                case GraphQlTokenKind.Name when _previous is { Kind: GraphQlTokenKind.Name, Value: "on" }:
                    _on = schema.Type(token.Value);
                    break;
                case GraphQlTokenKind.Name when _previous?.Kind == GraphQlTokenKind.At:
                    _directive = schema.Directive(token.Value);
                    break;
                // Aliases and fragment spreads do not change the current field; the name after an
                // alias's colon does.
                case GraphQlTokenKind.Name when _previous?.Kind == GraphQlTokenKind.Spread ||
                                                 next?.Kind == GraphQlTokenKind.Colon:
                    break;
                case GraphQlTokenKind.Name:
                    frame.Field = frame.Type?.Field(token.Value);
                    _directive = null;
                    break;
                case GraphQlTokenKind.ParenLeft:
                    _frames.Push(new Frame
                    {
                        Kind = FrameKind.Arguments,
                        Arguments = _directive?.Arguments ?? frame.Field?.Arguments ?? Array.Empty<GraphQlInputValue>(),
                    });
                    _directive = null;
                    break;
                case GraphQlTokenKind.BraceLeft:
                    _frames.Push(new Frame { Kind = FrameKind.Selection, Type = _on ?? schema.Type(frame.Field?.Type.Name) });
                    _on = null;
                    // Clearing the field stops a later "(" in this selection set from reusing the
                    // arguments of a field that was already closed.
                    frame.Field = null;
                    break;
                case GraphQlTokenKind.BraceRight:
                    _frames.Pop();
                    break;
            }
        }

        private void InTheVariables(Frame frame, GraphQlToken token)
        {
            switch (token.Kind)
            {
                case GraphQlTokenKind.Colon:
                    // After a colon comes a type; a new `$` or an `=` before a default value
                    // returns to name position.
                    frame.ValueNext = true;
                    break;
                case GraphQlTokenKind.Dollar:
                case GraphQlTokenKind.Equals:
                    frame.ValueNext = false;
                    break;
                case GraphQlTokenKind.ParenRight:
                    _frames.Pop();
                    break;
            }
        }

        private void InAValue(Frame frame, GraphQlToken token)
        {
            // Inside a list, every token is a value, so names there are never read as argument
            // names.
            bool value = frame.Kind == FrameKind.List || frame.ValueNext;
            switch (token.Kind)
            {
                case GraphQlTokenKind.Name when !value:
                    frame.Current = (frame.Kind == FrameKind.Object ? frame.Type?.InputFields : frame.Arguments)
                        ?.FirstOrDefault(input => input.Name == token.Value);
                    break;
                case GraphQlTokenKind.Colon:
                    frame.ValueNext = true;
                    break;
                case GraphQlTokenKind.BraceLeft when value:
                    _frames.Push(new Frame { Kind = FrameKind.Object, Type = schema.Type(Expected(frame)?.Name) });
                    break;
                case GraphQlTokenKind.BracketLeft when value:
                    // When the expected type is not a list, its items are assumed to have the type
                    // itself.
                    _frames.Push(new Frame { Kind = FrameKind.List, Item = Expected(frame)?.Item ?? Expected(frame) });
                    break;
                case GraphQlTokenKind.ParenRight:
                case GraphQlTokenKind.BracketRight:
                case GraphQlTokenKind.BraceRight:
                    _frames.Pop();
                    if (_frames.Count > 0)
                    {
                        // Closing a nested value finishes the parent's value, so the parent's next
                        // name is read as an argument or field name.
                        _frames.Peek().ValueNext = false;
                    }

                    break;
                // `$` keeps the value position open so the variable name after it is read as a
                // value, not as an argument name.
                case GraphQlTokenKind.Dollar:
                    break;
                default:
                    frame.ValueNext = false;
                    break;
            }
        }

        private static GraphQlTypeReference? Expected(Frame frame) => frame.Kind == FrameKind.List
            ? frame.Item
            : frame.Current?.Type;

        private IReadOnlyList<GraphQlCompletionOption> Values(GraphQlTypeReference? type)
        {
            GraphQlNamedType? named = schema.Type(type?.Name);
            IEnumerable<GraphQlCompletionOption> values = named?.Kind switch
            {
                GraphQlTypeKind.Enum => named.EnumValues.Select(value => new GraphQlCompletionOption
                {
                    Label = value.Name,
                    Insert = value.Name,
                    Kind = GraphQlCompletionKind.Value,
                    Description = value.Description,
                    IsDeprecated = value.IsDeprecated,
                }),
                _ when named is { Name: "Boolean" } => new[] { "true", "false" }.Select(value => new GraphQlCompletionOption
                {
                    Label = value,
                    Insert = value,
                    Kind = GraphQlCompletionKind.Value,
                }),
                _ => Array.Empty<GraphQlCompletionOption>(),
            };
            // Declared variables are appended with their `$`, whatever their type, after any enum
            // or Boolean literals.
            return [.. values, .. _declared.Select(variable => Variable(variable, "$" + variable.Name))];
        }

        private static GraphQlCompletionOption Variable(GraphQlVariableDefinition variable, string written) =>
            new()
            {
                Label = written,
                Insert = written,
                Kind = GraphQlCompletionKind.Variable,
                Type = variable.Type,
            };

        private static GraphQlCompletionOption FieldOption(GraphQlField field) => new()
        {
            Label = field.Name,
            Insert = field.Name,
            Kind = GraphQlCompletionKind.Field,
            Type = field.Type.Written,
            Description = field.Description,
            IsDeprecated = field.IsDeprecated,
        };

        private static GraphQlCompletionOption InputOption(GraphQlInputValue input, GraphQlCompletionKind kind) => new()
        {
            Label = input.Name,
            Insert = input.Name + ": ",
            Kind = kind,
            Type = input.Type.Written,
            Description = input.Description,
        };

        private static GraphQlCompletionOption TypeOption(GraphQlNamedType type) => new()
        {
            Label = type.Name,
            Insert = type.Name,
            Kind = GraphQlCompletionKind.Type,
            Description = type.Description,
        };
    }
}
