using SylaZa.Contracts.Runs;
using SylaZa.Domain.Runs;

namespace SylaZa.Application.Runs;

/// <summary>
/// Sits one step a run reported back into the domain step the history is told with.
/// </summary>
public static class RunSteps
{
    /// <summary>The pairing one reported step stands for.</summary>
    public static RunStep Reported(RunStepResult step)
    {
        // A null step is refused here, before the translation reads its answer and response.
        ArgumentNullException.ThrowIfNull(step, nameof(step));

        return RunTranslation.ToDomain(step);
    }
}
