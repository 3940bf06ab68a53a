using SylaZa.Application.Environments;
using SylaZa.Domain.Environments;
using SylaZa.Infrastructure.Collections;
using SylaZa.Infrastructure.Storage;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace SylaZa.Infrastructure.Environments;

/// <summary>
/// The globals file - <c>globals.json</c> under the app data folder.
/// </summary>
/// <remarks>
/// A version field and the variables in the request file's own record shape.
/// </remarks>
public sealed class GlobalVariablesFile : IGlobalVariablesRepository
{
    /// <summary>The file under the app data folder.</summary>
    public const string FileName = "globals.json";

    /// <summary>Written now, and read only at this one.</summary>
    public const int Version = 1;

    private static readonly GlobalsRecord Nothing = new()
    {
        Version = Version,
        Variables = [],
    };

    private readonly DesktopJsonFile<GlobalsRecord> _file;

    // The latest move-aside, kept so a later read that found nothing unreadable
    // does not forget an earlier one.
    private string? _movedAside;

    public GlobalVariablesFile(IAppDataFolder folder, TimeProvider clock, ILogger<GlobalVariablesFile> log)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(log);

        _file = new DesktopJsonFile<GlobalsRecord>(
            folder,
            FileName,
            StoredJsonContext.Default.GlobalsRecord,
            Nothing,
            clock,
            log,
            validate: static record => Parsed(record) is not null);
    }

    /// <inheritdoc />
    public async Task<StoredGlobalVariables> ReadAsync(CancellationToken cancellationToken)
    {
        DesktopJsonReading<GlobalsRecord> read = await _file.ReadAsync(cancellationToken).ConfigureAwait(false);

        // Only a read that moved a file aside updates the field, so the path survives later clean
        // reads until another move-aside replaces it.
        if (read.MovedAside is { } movedAside)
        {
            _movedAside = movedAside;
        }

        return new StoredGlobalVariables
        {
            Globals = Parsed(read.Value) ?? GlobalVariables.None,
            MovedAside = _movedAside,
        };
    }

    /// <inheritdoc />
    public async Task SaveAsync(GlobalVariables globals, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(globals);

        GlobalsRecord record = new()
        {
            Version = Version,

            // Through the request file's own writer.
            Variables = CollectionContentFile.Records(globals.Variables),
        };

        await _file.WriteAsync(record, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>What the file holds as a globals file's, or nothing.</summary>
    /// <remarks>
    /// Also the file's validation predicate, so what this refuses is
    /// unreadable to the reader as well.
    /// </remarks>
    private static GlobalVariables? Parsed(GlobalsRecord record)
    {
        // Any version other than this one, including a missing one, yields null, as does a missing
        // variables array.
        if (record is not { Version: Version, Variables: { } stored }
            || CollectionContentFile.Read(stored) is not { } variables)
        {
            return null;
        }

        GlobalVariables parsed = new() { Variables = variables };

        // A set that parses but is refused by its own rules is treated the same as one that does
        // not parse.
        return parsed.Refusal() is null ? parsed : null;
    }
}

/// <summary>
/// The on-disk shape of the globals file.
/// </summary>
/// <remarks>
/// <c>Variables</c> is the request file's own record shape unchanged, so one
/// parser reads both files.
/// </remarks>
internal sealed record GlobalsRecord
{
    public int? Version { get; init; }

    public VariableRecord[]? Variables { get; init; }
}
