// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Files), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>What is known of the file at <paramref name="Path"/> without reading it.</summary>
public sealed record GetMachineFileInfo(string Path) : IQuery<MachineFileReading<MachineFileInfo>>;

internal sealed class GetMachineFileInfoHandler(IMachineFiles files) : IQueryHandler<GetMachineFileInfo, MachineFileReading<MachineFileInfo>>
{
    public Task<MachineFileReading<MachineFileInfo>> HandleAsync(GetMachineFileInfo query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return files.InfoAsync(query.Path, cancellationToken);
    }
}
