using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Threading;
using SylaZa.Domain.Collections;
using SylaZa.Infrastructure.Storage;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// Reads the collections of before from the one list every one of them sat in.
/// <para>
/// Every collection's contents are not read in here: a collection's <see cref="CollectionDetails"/>
/// are built by the <see cref="CollectionContentFile"/> from the folder of data and the collection's id.
/// </para>
/// </summary>
internal sealed class EarlierCollectionsFile : ISavedProjectsLegacyReader<CollectionDetails> {
  /// <summary>
  /// Set once by ReadTheContentsIn. TryRead throws while it is still null.
  /// </summary>
  private IAppDataFolder? _folder;

  /// <inheritdoc />
  public void ReadTheContentsIn(IAppDataFolder folder) {
    ArgumentNullException.ThrowIfNull(folder);
    // The first folder handed over wins, even across threads. Handing the same folder again is
    // accepted, but a different one throws.
    var handed = Interlocked.CompareExchange(ref _folder, folder, null);
    if (handed is not null && !ReferenceEquals(handed, folder)) {
      throw new InvalidOperationException(
        "The collections of before are read in another folder of data already.");
    }
  }

  /// <inheritdoc />
  public bool TryRead(
    JsonElement content,
    [NotNullWhen(true)] out IReadOnlyList<SavedProject<CollectionDetails>>? projects
  ) {
    // Set first so that every false return leaves it null.
    projects = null;
    // This throws rather than returning false, because a folder never handed over is a call-order
    // error, not unreadable content.
    var folder = _folder ?? throw new InvalidOperationException(
      "The folder of data the contents of the collections of before are read in was never handed over.");

    CollectionRecord[]? records;
    try {
      records = JsonSerializer.Deserialize(content, StoredJsonContext.Default.CollectionRecordArray);
    } catch (JsonException) {
      return false;
    }
    if (records is null) {
      return false;
    }

    var read = new List<SavedProject<CollectionDetails>>(records.Length);
    foreach (var record in records) {
      // All or nothing: one null entry, missing creation time, bad id or bad name rejects the
      // entire list.
      if (record is null || record.CreatedAt is not { } createdAt) {
        return false;
      }
      // The name must pass the collection rules and then the SDK rules, and the SDK name is built
      // from the parsed collection name.
      if (!Identifier.TryParse<SavedProjectId>(record.Id, out var savedProjectId) ||
          !CollectionName.TryParse(record.Name, out var collectionName, out var nameError) ||
          !SavedProjectName.TryParse(collectionName.Value, out var savedProjectName,
                out var sdkNameError)) {
        return false;
      }
      // Contents are not read here. The details come only from the folder path and the id.
      read.Add(SavedProject<CollectionDetails>.Create(savedProjectId, savedProjectName,
        CollectionContentFile.DetailsIn(folder.Path, savedProjectId), createdAt));
    }

    projects = read;
    return true;
  }
}
