using System;
using System.Collections.Generic;
using System.Linq;
using SylaZa.Contracts.Environments;
using SylaZa.Domain.Environments;
using Jalronor.Sdk.Domain;

namespace SylaZa.Application.Environments;

/// <summary>Mapping between the contract's environment shapes and the domain's.</summary>
internal static class EnvironmentTranslation
{
    /// <summary>
    /// Descriptions longer than this are cut to their first 500 characters when a draft becomes
    /// domain variables, so a 620-character description keeps characters 0 to 499. Secret values
    /// never reach the domain variable; they leave only through SecretsOf, and on the way back a
    /// secret with no entry in the kept map comes out with an empty value. Refusal maps only the
    /// listed error codes and throws for any other code.
    /// </summary>
    private const int MaxDescription = Variable.MaximumDescriptionLength;

    /// <summary>The draft as a domain environment, under the id it carries (a fresh one for a new environment).</summary>
    /// <param name="draft">The draft.</param>
    public static ApiEnvironment ToDomain(EnvironmentDraft draft) =>
        ApiEnvironment.Restore(new EnvironmentId(draft.Id), draft.Name, VariablesToDomain(draft.Variables));

    /// <summary>
    /// The draft's variables as domain ones, in order, skipping blank rows (empty name and empty value) and clipping a
    /// description longer than the domain takes. A secret variable's value is left empty.
    /// </summary>
    /// <param name="variables">The drafted variables.</param>
    public static IReadOnlyList<Variable> VariablesToDomain(IEnumerable<VariableDraft> variables) =>
        new List<Variable>(
            variables
                .Where(variable => variable.Name.Length > 0 || variable.Value.Length > 0)
                .Select(variable => new Variable
                {
                    Name = variable.Name,
                    Value = variable.Secret ? string.Empty : variable.Value,
                    Secret = variable.Secret,
                    Description = variable.Description.Length > MaxDescription
                        ? variable.Description.Substring(0, MaxDescription)
                        : variable.Description,
                }));

    /// <summary>The draft's secret variables' names and values, in order — what <c>EnvironmentSecrets.Write</c> saves beside the draft.</summary>
    /// <param name="draft">The draft.</param>
    public static IReadOnlyList<KeyValuePair<string, string>> SecretsOf(EnvironmentDraft draft) =>
        SecretsOf(draft.Variables);

    /// <summary>The secret variables' names and values, in order, the name-less ones set aside.</summary>
    /// <param name="variables">The variables.</param>
    public static IReadOnlyList<KeyValuePair<string, string>> SecretsOf(IEnumerable<VariableDraft> variables) =>
        new List<KeyValuePair<string, string>>(
            variables
                .Where(variable => variable.Secret && variable.Name.Length > 0)
                .Select(variable => KeyValuePair.Create(variable.Name, variable.Value)));

    /// <summary>A domain environment as a draft, its secrets' values taken from <paramref name="secrets"/>.</summary>
    /// <param name="environment">The environment.</param>
    /// <param name="secrets">The kept secrets' values (empty when they aren't there or didn't read).</param>
    /// <param name="secretsUnread">Whether the kept secrets didn't read.</param>
    public static EnvironmentDraft ToContract(
        ApiEnvironment environment,
        IReadOnlyDictionary<string, string> secrets,
        bool secretsUnread) =>
        new()
        {
            Id = environment.Id.Value,
            Name = environment.Name,
            Variables = VariablesToContract(environment.Variables, secrets),
            SecretsUnread = secretsUnread,
        };

    /// <summary>Domain variables as drafts, a secret one's value taken from <paramref name="secrets"/> under its name.</summary>
    /// <param name="variables">The variables.</param>
    /// <param name="secrets">The kept secrets' values, under the variables' names.</param>
    public static IReadOnlyList<VariableDraft> VariablesToContract(
        IEnumerable<Variable> variables,
        IReadOnlyDictionary<string, string> secrets) =>
        new List<VariableDraft>(
            variables.Select(variable => new VariableDraft
            {
                Name = variable.Name,
                Value = variable.Secret
                    ? secrets.GetValueOrDefault(variable.Name, string.Empty)
                    : variable.Value,
                Secret = variable.Secret,
                Description = variable.Description,
            }));

    /// <summary>An environment's refusal as the contract's; a request's not-found code means the environment is gone.</summary>
    /// <param name="error">A domain error whose code is one of an environment's.</param>
    public static EnvironmentRefusal Refusal(Error error) => error.Code switch
    {
        "renromex.environments.name_required" => EnvironmentRefusal.NameRequired,
        "renromex.environments.name_too_long" => EnvironmentRefusal.NameTooLong,
        "renromex.environments.name_taken" => EnvironmentRefusal.NameTaken,
        "renromex.environments.invalid_variable_name" => EnvironmentRefusal.InvalidVariableName,
        "renromex.environments.variable_name_taken" => EnvironmentRefusal.VariableNameTaken,
        "renromex.requests.not_found" => EnvironmentRefusal.NotFound,
        _ => throw new ArgumentOutOfRangeException(nameof(error), error.Code, "The error is not one of an environment."),
    };
}
