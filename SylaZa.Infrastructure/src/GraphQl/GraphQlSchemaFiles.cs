/*
 * Keeps each request's introspected GraphQL schema as its own JSON file in a per-collection folder
 * under the app data folder, named by the canonical strings of the collection and request
 * identifiers. Reads and writes go through a DesktopJsonFile that FileOf builds anew on each call,
 * at the relative path from NameOf, so no state is kept between calls beyond the injected folder,
 * clock and logger. Removal deletes one file or a whole collection folder directly, and IO or
 * access failures are logged, not thrown. Every public method does its work inside Task.Run.
 */
using SylaZa.Application.GraphQl;
using SylaZa.Domain.Requests;
using SylaZa.Infrastructure.Storage;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace SylaZa.Infrastructure.GraphQl;

/// <summary>
/// The schema files - <c>graphql/&lt;collection&gt;/&lt;request&gt;.json</c>
/// under the app data folder, one per request's introspected schema.
/// </summary>
/// <remarks>
/// One request, one file, and the store reads no file but its own request's.
/// Sending the request again overwrites the file, and removing the request
/// deletes it.
/// </remarks>
public sealed class GraphQlSchemaFiles : IGraphQlSchemaStore
{
    /// <summary>The folder under the app data folder.</summary>
    public const string FolderName = "graphql";

    private readonly IAppDataFolder _folder;
    private readonly TimeProvider _clock;
    private readonly ILogger<GraphQlSchemaFiles> _log;

    public GraphQlSchemaFiles(IAppDataFolder folder, TimeProvider clock, ILogger<GraphQlSchemaFiles> log)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(log);

        _folder = folder;
        _clock = clock;
        _log = log;
    }

    /// <inheritdoc />
    public Task<StoredGraphQlSchema?> ReadAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken)
        => Task.Run(async () =>
        {
            DesktopJsonReading<GraphQlSchemaRecord> schema =
                await FileOf(collection, request).ReadAsync(cancellationToken).ConfigureAwait(false);

            // A record with no Schema, as GraphQlSchemaRecord.None has, yields null rather than a
            // stored schema, and FetchedAt is used only when Schema is present.
            return schema.Value.Schema is { } introspection
                ? new StoredGraphQlSchema
                  {
                      Introspection = introspection.GetRawText(),
                      FetchedAt = schema.Value.FetchedAt,
                  }
                : null;
        }, cancellationToken);

    /// <inheritdoc />
    public Task WriteAsync(SavedProjectId collection, RequestId request, StoredGraphQlSchema schema, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(schema);

        return Task.Run(async () =>
        {
            using JsonDocument introspection = JsonDocument.Parse(schema.Introspection);

            // The clone is needed because the JsonDocument is disposed when this scope ends, and
            // its elements lose their backing memory with it; the clone holds its own copy, so the
            // record stays usable through the write. A malformed Introspection string makes Parse
            // throw, so the task fails before anything is written.
            JsonElement clone = introspection.RootElement.Clone();

            GraphQlSchemaRecord record = new()
            {
                Schema = clone,
                FetchedAt = schema.FetchedAt,
            };

            await FileOf(collection, request).WriteAsync(record, cancellationToken).ConfigureAwait(false);
        }, cancellationToken);
    }

    /// <inheritdoc />
    public Task RemoveAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken)
        => Task.Run(() =>
        {
            // This is the same relative path that FileOf uses, made absolute because File.Delete
            // needs the full path.
            string path = Path.Combine(_folder.Path, NameOf(collection, request));

            // DirectoryNotFoundException derives from IOException, so a missing collection folder
            // is also logged here rather than failing the removal.
            try
            {
                File.Delete(path);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                GraphQlSchemaFilesLog.Undeleted(_log, path, exception);
            }
        }, cancellationToken);

    /// <inheritdoc />
    /// <remarks>
    /// The collection's whole folder, named by the collection's canonical
    /// string.
    /// </remarks>
    public Task RemoveAllAsync(SavedProjectId collection, CancellationToken cancellationToken)
        => Task.Run(() =>
        {
            // This is the middle segment of NameOf's path, so deleting it removes the schema of
            // every request in the collection.
            string folder = Path.Combine(_folder.Path, FolderName, Identifier.ToCanonicalString(collection));
            try
            {
                // The check skips collections that never stored a schema. If the folder vanishes
                // between the check and the delete, that case lands in the catch.
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, recursive: true);
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                GraphQlSchemaFilesLog.Undeleted(_log, folder, exception);
            }
        }, cancellationToken);

    /// <summary>
    /// The validator accepts only a Schema that is a JSON object, so a stored null, array, string
    /// or number is refused.
    /// </summary>
    private DesktopJsonFile<GraphQlSchemaRecord> FileOf(SavedProjectId collection, RequestId request)
        => new(
            _folder,
            NameOf(collection, request),
            StoredJsonContext.Default.GraphQlSchemaRecord,
            GraphQlSchemaRecord.None,
            _clock,
            _log,
            validate: static record => record.Schema is { ValueKind: JsonValueKind.Object });

    /// <summary>The request's schema file, relative to the app data folder.</summary>
    private static string NameOf(SavedProjectId collection, RequestId request)
        => Path.Combine(FolderName, Identifier.ToCanonicalString(collection), Identifier.ToCanonicalString(request)) + ".json";
}

/// <summary>Log messages of <see cref="GraphQlSchemaFiles"/>.</summary>
internal static partial class GraphQlSchemaFilesLog
{
    [LoggerMessage(EventId = 1, Level = LogLevel.Warning,
        Message = "The schema of GraphQL at {Path} could not be deleted, and is left where it is.")]
    public static partial void Undeleted(ILogger log, string path, Exception exception);
}

/// <summary>
/// The on-disk shape of a schema file.
/// </summary>
internal sealed record GraphQlSchemaRecord
{
    /// <summary>
    /// Schema is null and FetchedAt is the default, so ReadAsync reports this default as no schema.
    /// </summary>
    public static readonly GraphQlSchemaRecord None = new();

    public JsonElement? Schema { get; init; }

    public DateTimeOffset FetchedAt { get; init; }
}
