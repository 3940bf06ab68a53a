using SylaZa.Application.Environments;
using SylaZa.Contracts.Environments;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Forms;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Environments;

/// <summary>
/// Asks whether <see cref="Environments"/> may be saved. The names are judged first (empty, then oversized,
/// then doubled), then the variables. <see cref="Known"/> holds the rows already built, which are reused
/// while their drafts are unchanged.
/// </summary>
[NotCountedAsFeature]
internal sealed record CheckEnvironments(
    IReadOnlyList<EnvironmentDraft> Environments,
    GlobalVariablesDraft? Globals,
    GlobalVariablesDraft? GivenGlobals,
    IReadOnlyDictionary<Guid, EnvironmentRows> Known) : IQuery<EnvironmentsCheck>;

/// <summary>
/// Every refusal the dialog shows: each name's message, whether the globals are refused, which
/// environments name a secret, and the first environment refused. <see cref="TheGlobals"/> keys the
/// globals' rows next to the environments' rows.
/// </summary>
internal sealed record EnvironmentsCheck
{
    public required IReadOnlyDictionary<Guid, Said> NameRefusals { get; init; }

    public required IReadOnlyDictionary<Guid, EnvironmentRows> Rows { get; init; }

    public bool GlobalsRefused { get; init; }

    public IReadOnlySet<Guid> SecretsNamed { get; init; } = new HashSet<Guid>();

    /// <summary>Whether the globals were edited.</summary>
    public bool GlobalsEdited { get; init; }

    /// <summary>The first environment refused, or null when none is.</summary>
    public Guid? FirstRefused { get; init; }

    /// <summary>Keys <see cref="Rows"/> for the globals, which are listed next to the environments.</summary>
    public static readonly Guid TheGlobals = Guid.Empty;

    /// <summary>
    /// A shared empty result, with no refusals, no rows and no first refused environment.
    /// </summary>
    public static EnvironmentsCheck None { get; } = new()
    {
        NameRefusals = new Dictionary<Guid, Said>(),
        Rows = new Dictionary<Guid, EnvironmentRows>()
    };
}

/// <summary>
/// The <paramref name="Rows"/> a grid holds for one environment, with the <paramref name="Of"/> they came
/// from, because the dialog only rebuilds them once the draft changes.
/// </summary>
internal sealed record EnvironmentRows(
    IReadOnlyList<VariableDraft> Of,
    IReadOnlyList<KeyValueRow> Rows);

/// <summary>
/// Every environment draft judged at once; each name is judged against the names before it.
/// </summary>
internal sealed class CheckEnvironmentsHandler : IQueryHandler<CheckEnvironments, EnvironmentsCheck>
{
    public Task<EnvironmentsCheck> HandleAsync(CheckEnvironments query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Environments);
        ArgumentNullException.ThrowIfNull(query.Known);
        var namesRefused = new Dictionary<Guid, Said>();
        // One extra slot leaves room for the globals' rows.
        var rows = new Dictionary<Guid, EnvironmentRows>(query.Environments.Count + 1);
        var names = new List<string>(query.Environments.Count);
        var secretsNamed = new HashSet<Guid>();
        Guid? firstRefused = null;

        foreach (var environment in query.Environments)
        {
            // Checked once per environment, so a cancelled check stops before the next draft and
            // returns no partial result.
            cancellationToken.ThrowIfCancellationRequested();
            // Only a named secret counts; a row marked secret with an empty name leaves the
            // environment out of the set.
            if (environment.Variables.Any(variable => variable.Secret && variable.Name.Length > 0))
            {
                secretsNamed.Add(environment.Id);
            }

            // Names are judged in the order the drafts hold them, each against those before it.
            var refusal = NameRefusalOf(environment, names);
            if (refusal is not null)
            {
                namesRefused[environment.Id] = refusal;
            }

            // Added even when refused, so a later draft with the same name is refused as taken as
            // well, and every copy after the first shows the message.
            names.Add(environment.Name);

            rows[environment.Id] = RowsOf(environment.Id, environment.Variables, query.Known);

            // Tested after the name has joined the list, so an environment whose name is fine but
            // whose variables are refused can still be the first refused; only the earliest such
            // environment is kept.
            if (firstRefused is null && (namesRefused.ContainsKey(environment.Id) || !AreValid(environment.Variables)))
            {
                firstRefused = environment.Id;
            }
        }

        if (query.Globals is not null)
        {
            // The globals' rows share the dictionary under the empty Guid, so an environment whose
            // Id is the empty Guid would have its rows overwritten here.
            rows[EnvironmentsCheck.TheGlobals] = RowsOf(EnvironmentsCheck.TheGlobals, query.Globals.Variables, query.Known);
        }

        return Task.FromResult(new EnvironmentsCheck
        {
            NameRefusals = namesRefused,
            Rows = rows,
            GlobalsRefused = query.Globals is not null && !AreValid(query.Globals.Variables),
            SecretsNamed = secretsNamed,
            GlobalsEdited = CompareEnvironmentsHandler.GlobalsEdited(query.Globals, query.GivenGlobals),
            FirstRefused = firstRefused
        });
    }

    private static Said? NameRefusalOf(EnvironmentDraft environment, IReadOnlyList<string> earlier) =>
        EnvironmentChecks.NameRefusal(environment.Name, earlier) switch
        {
            EnvironmentRefusal.NameRequired => new Said("EnvironmentsDialog_NameRequired"),
            EnvironmentRefusal.NameTooLong => new Said(
                "EnvironmentsDialog_NameTooLong",
                EnvironmentLimits.NameMaximumLength),
            EnvironmentRefusal.NameTaken => new Said("EnvironmentsDialog_NameTaken", environment.Name.Trim()),
            _ => null
        };

    /// <summary>
    /// Whether a scope's rows are valid - every named variable has a valid name that no other variable in
    /// the same scope shares, and an unnamed variable has no value.
    /// </summary>
    internal static bool AreValid(IReadOnlyList<VariableDraft> variables)
    {
        var names = CountOf(variables.Select(variable => variable.Name));
        foreach (var variable in variables)
        {
            // An unnamed row is refused only when it holds a value; a fully blank row is allowed.
            // A named row is refused when its name is invalid or when two or more rows in this
            // scope share it.
            if (variable.Name.Length == 0 ? variable.Value.Length > 0 : !EnvironmentChecks.IsValidVariableName(variable.Name) || names[variable.Name] > 1)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Counts every non-empty name, compared ordinally.</summary>
    internal static Dictionary<string, int> CountOf(IEnumerable<string> names)
    {
        var counted = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var name in names)
        {
            if (name.Length > 0)
            {
                // GetValueOrDefault starts a new name at zero, so names ["a", "a", "", "b"] count
                // as a=2, b=1 and the empty name is never added.
                counted[name] = counted.GetValueOrDefault(name) + 1;
            }
        }

        return counted;
    }

    /// <summary>
    /// The known rows while <paramref name="variables"/> is still the list they came from, and rebuilt
    /// from the drafts otherwise.
    /// </summary>
    private static EnvironmentRows RowsOf(
        Guid id,
        IReadOnlyList<VariableDraft> variables,
        IReadOnlyDictionary<Guid, EnvironmentRows> known)
    {
        // Reused only while the draft still holds the very same list instance; an equal but new
        // list is rebuilt, so an edit that replaces the list always yields fresh rows.
        if (known.TryGetValue(id, out var current) && ReferenceEquals(current.Of, variables))
        {
            return current;
        }

        var rows = new KeyValueRow[variables.Count];
        for (var index = 0; index < variables.Count; index++)
        {
            var variable = variables[index];
            rows[index] = new KeyValueRow
            {
                Name = variable.Name,
                Value = variable.Value,
                Enabled = true,
                Secret = variable.Secret,
                Description = variable.Description
            };
        }

        return new EnvironmentRows(variables, rows);
    }
}

/// <summary>
/// Every name in the grid's rows judged at once - invalid or used twice - by the same rules the handler
/// judges a draft by.
/// </summary>
[NotCountedAsFeature]
public sealed record CheckEnvironmentVariables(
    IReadOnlyList<KeyValueRow> Rows) : IQuery<IReadOnlyList<KeyValueCheck>>;

/// <summary>
/// Judges a variable grid's names.
/// </summary>
internal sealed class CheckEnvironmentVariablesHandler(IStringLocalizer<EnvironmentsDialog> text)
    : IQueryHandler<CheckEnvironmentVariables, IReadOnlyList<KeyValueCheck>>
{
    private readonly IStringLocalizer<EnvironmentsDialog> _text = text ?? throw new ArgumentNullException(nameof(text));

    public Task<IReadOnlyList<KeyValueCheck>> HandleAsync(
        CheckEnvironmentVariables query,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Rows);
        // Counting the whole grid first lets each row compare its name against rows after it as
        // well as before, so both copies of a doubled name show the message.
        var counted = CheckEnvironmentsHandler.CountOf(query.Rows.Select(row => row.Name));
        var checks = new KeyValueCheck[query.Rows.Count];
        for (var index = 0; index < checks.Length; index++)
        {
            var name = query.Rows[index].Name;
            // An empty name is never checked here, matching AreValid, and an invalid name is
            // reported before a doubled one, so each row carries at most one message.
            checks[index] = name.Length == 0
                ? KeyValueCheck.None
                : !EnvironmentChecks.IsValidVariableName(name)
                    ? new KeyValueCheck { NameError = _text["EnvironmentsDialog_VariableInvalid", EnvironmentLimits.VariableNameMaximumLength].Value }
                    : counted[name] > 1
                        ? new KeyValueCheck { NameError = _text["EnvironmentsDialog_VariableTaken", name].Value }
                        : KeyValueCheck.None;
        }

        return Task.FromResult<IReadOnlyList<KeyValueCheck>>(checks);
    }
}
