using System;
using System.IO;
using Jalronor.Sdk.Application.Queries;
using SylaZa.Contracts.Transfer;

namespace SylaZa.Application.Transfer;

// Writes one collection into a caller-chosen stream in the chosen format,
// with or without secret values.
public sealed record ExportCollection(
    Guid CollectionId,
    Stream Destination) : IQuery<CollectionExportAnswer>
{
    public CollectionExportFormat Format { get; init; }

    /// <summary>
    /// False by default, so an export leaves secret values out unless asked.
    /// </summary>
    public bool WithSecretValues { get; init; }
}
