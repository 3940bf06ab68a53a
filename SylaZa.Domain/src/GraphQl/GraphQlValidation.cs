namespace SylaZa.Domain.GraphQl;

/// <summary>The <see cref="GraphQlValidation"/> rules one reading can be held to.</summary>
/// <remarks>
/// <para>
/// Each rule checks the authored document against the schema the server publishes:
/// unknown fields, arguments, types and fragments, missing arguments and selections,
/// selections on leaf types, fragments that cannot apply, undeclared variables, and the
/// use of deprecated fields, which is reported as a warning.
/// </para>
///
/// <para>
/// A reading&#39;s own malformation wins because every rule judges a document that was
/// actually read, and reporting a missing field against a tree that stopped being
/// assembled would point the user at a problem that does not exist.
/// <para><see href="https://spec.graphql.org/September2025/#sec-Validation"/>
/// </para>
/// </para>
/// </remarks>
public static class GraphQlValidation
{
    /// <summary>Returns the findings for one authored reading, in source order.</summary>
    /// <remarks>
    /// <para>
    /// A reading whose tokens could not be assembled is reported as one finding over the
    /// failed span and nothing else, because every rule below walks that tree. Every
    /// operation and every fragment definition the document holds is walked.
    /// </para>
    /// </remarks>
    public static IReadOnlyList<GraphQlDiagnostic> Validate(GraphQlReading reading, GraphQlSchema schema)
    {
        ArgumentNullException.ThrowIfNull(reading);
        ArgumentNullException.ThrowIfNull(schema);

        // A reading that failed to assemble has no tree to walk, so its single syntax finding is
        // returned before any rule runs.
        if (reading.Error is { } error)
        {
            return
            [
                new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.Syntax,
                    Subjects = [error.Message],
                    Span = new GraphQlSpan(error.Offset, error.Offset + 1),
                },
            ];
        }

        var document = reading.Document;
        var found = new List<GraphQlDiagnostic>();
        var walk = new Walk(schema, document, found);

        foreach (var operation in document.Operations)
        {
            // An operation kind the schema has no root for skips the field walk, but its variables
            // are still checked below.
            var root = schema.RootOf(operation.Kind);
            if (root is not null)
            {
                walk.Selections(operation.Selections, root);
            }

            // Declared names are compared ordinally, so "$Id" and "$id" count as different
            // variables.
            var declared = operation.Variables
                .Select(variable => variable.Name)
                .ToHashSet(StringComparer.Ordinal);

            // A directive such as <c>@include(if: $show)</c> names a variable that has to be
            // declared just as an <c>(id: $id)</c> argument does.
            found.AddRange(VariablesIn(operation.Directives)
                .Concat(VariablesIn(operation.Selections))
                .Where(use => !declared.Contains(use.Name))
                .Select(use => new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.UndeclaredVariable,
                    Subjects = [use.Name],
                    Span = use.Span,
                }));
        }

        foreach (var fragment in document.Fragments)
        {
            var condition = schema.Type(fragment.TypeCondition);
            if (condition is not null)
            {
                walk.Selections(fragment.Selections, condition);
            }
            else
            {
                found.Add(UnknownType(fragment.TypeCondition, fragment.TypeConditionSpan));
            }
        }

        // Operations and fragments are walked in separate passes, so sorting by start offset is
        // what puts the findings back into source order; ties keep their insertion order.
        return [.. found.OrderBy(diagnostic => diagnostic.Span.Start)];
    }

    /// <summary>Collects the variables the arguments of some directives write.</summary>
    private static IEnumerable<GraphQlVariableUse> VariablesIn(IEnumerable<GraphQlDirectiveNode> directives)
    {
        var arguments = directives.SelectMany(directive => directive.Arguments);

        return arguments.SelectMany(argument => argument.Variables);
    }

    /// <summary>Collects the variables a selection and everything nested inside it write.</summary>
    private static IEnumerable<GraphQlVariableUse> VariablesIn(IEnumerable<GraphQlSelection> selections)
    {
        return selections.SelectMany(selection =>
            selection.Arguments.SelectMany(argument => argument.Variables)
            .Concat(VariablesIn(selection.Directives))
            .Concat(VariablesIn(selection.Selections ?? [])));
    }

    /// <summary>An unknown type finding names the type and points at its authored name.</summary>
    /// <remarks>
    /// Fragment definitions and inline fragments report the same finding, and one helper keeps the
    /// two messages from quoting the name differently.
    /// </remarks>
    private static GraphQlDiagnostic UnknownType(string name, GraphQlSpan span) =>
        new()
        {
            Kind = GraphQlDiagnosticKind.UnknownType,
            Subjects = [name],
            Span = span,
        };

    /// <summary>Carries what one pass over a document needs without threading it through every call.</summary>
    private sealed class Walk(GraphQlSchema schema, GraphQlDocument document, List<GraphQlDiagnostic> found)
    {
        public void Selections(IReadOnlyList<GraphQlSelection> selections, GraphQlNamedType type)
        {
            foreach (var selection in selections)
            {
                switch (selection.Kind)
                {
                    case GraphQlSelectionKind.Field:
                        Field(selection, type);
                        break;

                    case GraphQlSelectionKind.InlineFragment:
                        // An inline fragment carries its type condition in Name, and a fragment
                        // with no condition takes on the enclosing type.
                        Fragment(selection, selection.Name, selection.Selections ?? [], type);
                        break;

                    default:
                        // Every kind that is neither a field nor an inline fragment is treated as
                        // a named fragment spread.
                        Spread(selection, type);
                        break;
                }
            }
        }

        private void Field(GraphQlSelection selection, GraphQlNamedType type)
        {
            var name = selection.Name;

            // Every type answers the introspection field, whatever the schema declares.
            if (name == "__typename")
            {
                return;
            }

            // An unknown field gives no type to descend into, so its arguments and selections go
            // unchecked and only one finding is reported.
            var field = type.Field(name);
            if (field is null)
            {
                found.Add(new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.UnknownField,
                    Subjects = [type.Name, name],
                    Span = selection.Span,
                });

                return;
            }

            // Argument names are compared with ordinal string equality, matching GraphQL's
            // case-sensitive names.
            foreach (var given in selection.Arguments.Where(given => !field.Arguments.Any(known => known.Name == given.Name)))
            {
                found.Add(new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.UnknownArgument,
                    Subjects = [name, given.Name],
                    Span = given.Span,
                });
            }

            // A missing required argument is reported on the whole field, because there is no
            // authored argument to point at.
            foreach (var known in field.Arguments.Where(known => known.IsRequired && !selection.Arguments.Any(given => given.Name == known.Name)))
            {
                found.Add(new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.MissingArgument,
                    Subjects = [name, known.Name, known.Type.Written],
                    Span = selection.Span,
                });
            }

            if (field.IsDeprecated)
            {
                found.Add(new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.Deprecated,
                    Subjects = field.DeprecationReason is { } reason ? [name, reason] : [name],
                    Span = selection.Span,
                    Severity = GraphQlSeverity.Warning,
                });
            }

            // A field whose type the schema does not define ends the walk quietly here, and no
            // finding is reported for it.
            var above = schema.Type(field.Type.Name);
            if (above is null)
            {
                return;
            }

            // Selections that are present but empty still count as a selection on a leaf, because
            // the check is for null and not for emptiness.
            if (above.IsLeaf && selection.Selections is not null)
            {
                found.Add(new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.SelectionOnLeaf,
                    Subjects = [name, field.Type.Written],
                    Span = selection.Span,
                });

                return;
            }

            if (above.IsComposite && selection.Selections is null)
            {
                found.Add(new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.MissingSelection,
                    Subjects = [name, field.Type.Written],
                    Span = selection.Span,
                });

                return;
            }

            // A type that is neither leaf nor composite ends here without being descended into.
            if (above.IsComposite)
            {
                // Recursion only goes into the named type, so list and nonnull wrapping never
                // affect which fields are checked.
                Selections(selection.Selections!, above);
            }
        }

        private void Fragment(
            GraphQlSelection selection,
            string? on,
            IReadOnlyList<GraphQlSelection> selections,
            GraphQlNamedType type)
        {
            if (on is null)
            {
                Selections(selections, type);
                return;
            }

            var condition = schema.Type(on);
            if (condition is null)
            {
                // The finding covers the whole inline fragment, not only its condition name,
                // because the selection span is the only one available.
                found.Add(UnknownType(on, selection.Span));
                return;
            }

            Fits(condition, type, selection.Span);
            // The body is still walked against the condition after an incompatibility finding, so
            // field errors inside it are reported as well.
            Selections(selections, condition);
        }

        private void Spread(GraphQlSelection selection, GraphQlNamedType type)
        {
            var fragment = document.Fragments.FirstOrDefault(defined => defined.Name == selection.Name);
            if (fragment is null)
            {
                found.Add(new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.UnknownFragment,
                    Subjects = [selection.Name],
                    Span = selection.Span,
                });

                return;
            }

            // The spread's own body is never walked here, because each fragment definition is
            // walked once in Validate; this keeps recursive spreads from looping.
            var condition = schema.Type(fragment.TypeCondition);
            if (condition is not null)
            {
                Fits(condition, type, selection.Span);
            }
        }

        private void Fits(GraphQlNamedType condition, GraphQlNamedType type, GraphQlSpan span)
        {
            // The overlap check needs both types to be composite; a leaf on either side passes
            // silently here.
            if (condition.IsComposite && type.IsComposite && !schema.Overlap(condition, type))
            {
                found.Add(new GraphQlDiagnostic
                {
                    Kind = GraphQlDiagnosticKind.IncompatibleFragment,
                    Subjects = [condition.Name, type.Name],
                    Span = span,
                });
            }
        }
    }
}
