using SylaZa.Contracts.Environments;
using SylaZa.Domain.Environments;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Files;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Writes one environment's variables out as an environment file.
/// </summary>
/// <param name="Environment">
/// The environment as the editor holds it.
/// </param>
public sealed record ExportEnvironment(EnvironmentDraft Environment)
    : IQuery<EnvironmentExport>
{
    /// <summary>
    /// Whether secret values are written to the file; when off, they are left blank.
    /// </summary>
    public bool WithSecretValues { get; init; }
}

/// <summary>
/// Renders an environment into its file shape.
/// </summary>
internal sealed class ExportEnvironmentHandler(IEnvironmentFileWriter writer)
    : IQueryHandler<ExportEnvironment, EnvironmentExport>
{
    private const string JsonMediaType = "application/json";

    /// <summary>
    /// Checked at construction, so a missing writer fails when the handler is built rather than on
    /// the first export.
    /// </summary>
    private readonly IEnvironmentFileWriter _writer = writer ?? throw new ArgumentNullException(nameof(writer));

    /// <inheritdoc />
    public Task<EnvironmentExport> HandleAsync(ExportEnvironment query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(
            query.Environment);

        // Shared with the archive path in ExportCollectionHandler, so both write the same file
        // shape.
        var file = FileOf(query.Environment, query.WithSecretValues);
        return Task.FromResult(new EnvironmentExport
        {
            FileName = SuggestedFileName.From(_writer.FileNameOf(file.Name), JsonMediaType),
            Content = _writer.Write(file),
        });
    }

    /// <summary>
    /// One environment's variables as its file; secret values are blanked unless asked for.
    /// </summary>
    internal static EnvironmentFile FileOf(EnvironmentDraft environment, bool withSecretValues)
        => new()
        {
            Name = environment.Name.Trim(),
            Variables = [.. environment.Variables
                .Where(variable => variable.Name.Length > 0).Select(
                    variable =>
                        new EnvironmentFileVariable
                        {
                            Key = variable.Name,
                            Value = variable.Secret && !withSecretValues
                                ? string.Empty
                                : variable.Value,
                            Secret = variable.Secret,
                        })],
        };
}
