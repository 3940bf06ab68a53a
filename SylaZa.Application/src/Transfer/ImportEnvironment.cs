/*
 * Imports an environment from a file on disk as the result of a query. The handler reads the
 * file's bytes and parses them as an ordinary or a globals environment, depending on the query's
 * flag. It then turns each kept variable into a draft. A failure at each step returns its own
 * outcome instead of throwing. The name comes from the file, or failing that from the file name,
 * shortened to the environment name limit.
 */
using System.Runtime.CompilerServices;
using SylaZa.Contracts.Environments;
using SylaZa.Domain.Environments;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Transfer;

public sealed record ImportEnvironment(
    string Path
) : IQuery<EnvironmentImport>
{
    public bool Globals { get; init; }
}

internal sealed class ImportEnvironmentHandler : IQueryHandler<ImportEnvironment, EnvironmentImport>
{
    public ImportEnvironmentHandler(IMachineFiles files, IEnvironmentFileReader reader)
    {
        ArgumentNullException.ThrowIfNull(files);
        ArgumentNullException.ThrowIfNull(reader);

        _files = files;
        _reader = reader;
    }

    private const string EnvironmentWord = "environment";

    private readonly IMachineFiles _files;
    private readonly IEnvironmentFileReader _reader;

    public async Task<EnvironmentImport> HandleAsync(
        ImportEnvironment query,
        CancellationToken cancellationToken
    )
    {
        ArgumentNullException.ThrowIfNull(query);

        // Content that is null means the file could not be read, and that is reported before any
        // parsing.
        var read = await _files.ReadBytesAsync(query.Path, cancellationToken).ConfigureAwait(false);
        if (read.Content is null)
            return EnvironmentImport.Unreadable();

        // A null result from either reader means the bytes do not hold an environment.
        var file = query.Globals ? _reader.ReadGlobals(read.Content) : _reader.Read(read.Content);
        if (file is null)
            return EnvironmentImport.NotAnEnvironment();

        var variables = new List<VariableDraft>(file.Variables.Count);
        var taken = new HashSet<string>(StringComparer.Ordinal);
        // Disabled entries, invalid names and repeated keys are dropped, and a repeated key keeps
        // its first entry by ordinal comparison; Skipped later counts these as the total minus the
        // kept.
        foreach (var variable in file.Variables)
            if (variable.Enabled && Variable.IsValidName(variable.Key)
                && taken.Add(variable.Key))
                variables.Add(new VariableDraft
                {
                    Name = variable.Key, Value = variable.Value, Secret = variable.Secret,
                });

        return
            new EnvironmentImport
            {
                Outcome = EnvironmentImportOutcome.Imported,
                // A file that names no environment gives it the name of the file.
                Name = Fitted(file.Name.Trim() is { Length: > 0 } name ? name : NameOfTheFile(query.Path)),
                Variables = variables,
                Skipped = file.Variables.Count - variables.Count,
            };
    }

    /// <summary>The file's name without the directories or the .environment part of it.</summary>
    private static string NameOfTheFile(string path)
    {
        // For "dev.environment.json" this gives "dev.environment", whose inner ".environment"
        // extension is found and cut, leaving "dev". A name without that inner part is only
        // trimmed.
        var name = System.IO.Path.GetFileNameWithoutExtension(path);
        var inside = System.IO.Path.GetExtension(name);
        return inside.Contains(EnvironmentWord, StringComparison.OrdinalIgnoreCase)
            ? name[..^inside.Length].Trim()
            : name.Trim();
    }

    /// <summary>At most 60 characters, never splitting a pair.</summary>
    private static string Fitted(string name) =>
        name.Length <= ApiEnvironment.MaximumNameLength
            ? name
            : name[..(char.IsHighSurrogate(name[ApiEnvironment.MaximumNameLength - 1])
                ? ApiEnvironment.MaximumNameLength - 1 : ApiEnvironment.MaximumNameLength)].TrimEnd();
}
