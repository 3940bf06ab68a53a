using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Runs;

/// <summary>Drops a finished run’s retained steps so its export link dies — idempotent.</summary>
[NotCountedAsFeature]
public sealed record ForgetRun(Guid RunId) : ICommand;

/// <summary>The <see cref="ForgetRun"/> handler (lives in the Application).</summary>
internal sealed class ForgetRunHandler : ICommandHandler<ForgetRun>
{
    private readonly RunRecords _records;

    public ForgetRunHandler(RunRecords records)
    {
        ArgumentNullException.ThrowIfNull(records);
        _records = records;
    }

    /// <summary>
    /// Completes synchronously; the token is not consulted because the removal is an in-memory
    /// call.
    /// </summary>
    public Task HandleAsync(ForgetRun command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // Forgetting an unknown or already dropped run is expected to be harmless, which keeps the
        // command idempotent as the record's summary promises.
        _records.Forget(command.RunId);
        return Task.CompletedTask;
    }
}
