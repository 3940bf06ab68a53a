using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Desktop.Files;

namespace SylaZa.Application.Transfer;

/// <summary>
/// The one place that names collection export files, so every caller hands out the same
/// suggestion for the same format.
/// </summary>
public static class CollectionExportFiles
{
    /// <summary>
    /// Shared inside the assembly so other code names JSON exports with this same media type.
    /// </summary>
    internal const string JsonMediaType = "application/json";
    private const string ZipMediaType = "application/zip";
    private const string CollectionSuffix = ".postman_collection.json";
    private const string ZipSuffix = ".zip";

    /// The suggested file name for exporting the named collection in the given format.
    public static string NameOf(string collectionName, CollectionExportFormat format)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(collectionName);
        // Any format other than CollectionAndEnvironments falls through to the JSON collection name, so a newly added
        // format is named as JSON until handled here.
        return format == CollectionExportFormat.CollectionAndEnvironments
            ? SuggestedFileName.From(collectionName.Trim() + ZipSuffix, ZipMediaType)
            : SuggestedFileName.From(collectionName.Trim() + CollectionSuffix, JsonMediaType);
    }
}
