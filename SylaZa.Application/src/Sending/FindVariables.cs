using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Sending;

/// <summary>
/// Carves the `{{…}}` placeholders out of a piece of text and checks each one against the names the
/// request can use, without resolving the values. <see cref="VariableSubstitution.PlaceholdersIn"/> is the
/// one place the syntax is defined.
/// </summary>
public sealed record FindVariables(string Text, VariablesInScope Scope) : IQuery<IReadOnlyList<VariableFound>>;

/// <summary>
/// Checks each placeholder against the scope it is given: a variable of the scope is known, a dynamic
/// variable the scope lists is known, any other name is not.
/// </summary>
internal sealed class FindVariablesHandler : IQueryHandler<FindVariables, IReadOnlyList<VariableFound>>
{
    /// <summary>
    /// The known names, built once per scope object and held weakly, so they do not outlive it.
    /// </summary>
    private static readonly ConditionalWeakTable<VariablesInScope, KnownNames> Known = new();

    /// <summary>
    /// Holds the names of one scope in two ordinal sets, so each placeholder is checked by a hash
    /// lookup instead of a scan of the scope's lists.
    /// </summary>
    private sealed class KnownNames
    {
        private readonly HashSet<string> _variables;
        private readonly HashSet<string> _dynamics;

        private KnownNames(HashSet<string> variables, HashSet<string> dynamics) =>
            (_variables, _dynamics) = (variables, dynamics);

        public static KnownNames Of(VariablesInScope scope)
        {
            // Ordinal comparison makes names case-sensitive, so "Host" does not match a variable
            // named "host".
            var variables = new HashSet<string>(scope.Variables.Count, StringComparer.Ordinal);
            foreach (var variable in scope.Variables)
            {
                // A name defined twice is stored once, since the set ignores the repeat.
                variables.Add(variable.Name);
            }

            var dynamics = new HashSet<string>(scope.Dynamics.Count, StringComparer.Ordinal);
            foreach (var dynamic in scope.Dynamics)
            {
                dynamics.Add(dynamic.Name);
            }

            return new(variables, dynamics);
        }

        /// <remarks>
        /// A name that is not dynamic is looked up among the variables; a dynamic one is looked up among the
        /// dynamic variables by the part before its argument list.
        /// </remarks>
        public bool Has(string name)
        {
            if (!DynamicVariables.IsDynamic(name))
            {
                return _variables.Contains(name);
            }

            // A dynamic name with arguments is looked up by what comes before "(", so "name(1,2)"
            // is checked as "name".
            var open = name.IndexOf('(', StringComparison.Ordinal);
            return _dynamics.Contains(open < 0 ? name : name[..open]);
        }
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<VariableFound>> HandleAsync(FindVariables query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var placeholders = VariableSubstitution.PlaceholdersIn(query.Text);
        // Text without placeholders answers empty and never builds the known names for the scope.
        if (placeholders.Count is 0)
        {
            return Task.FromResult<IReadOnlyList<VariableFound>>([]);
        }

        // The table is keyed by object identity: the same scope instance reuses its names, while
        // an equal but separate scope builds them again.
        var knownNames = Known.GetValue(query.Scope, KnownNames.Of);

        // One result per placeholder, in the order they are found, so a name used twice is
        // reported twice.
        var found = new VariableFound[placeholders.Count];
        for (var i = 0; i < placeholders.Count; i++)
        {
            var placeholder = placeholders[i];
            found[i] = new()
            {
                Start = placeholder.Start,
                Length = placeholder.Length,
                Known = knownNames.Has(placeholder.Name)
            };
        }

        return Task.FromResult<IReadOnlyList<VariableFound>>(found);
    }
}
