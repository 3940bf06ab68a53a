namespace SylaZa.Domain.Runs;

/// <summary>How a run step ended.</summary>
public enum RunStepOutcome
{
    /// <summary>Every check over the response held.</summary>
    Passed,

    /// <summary>The response arrived and at least one check did not hold.</summary>
    Failed,

    /// <summary>No response arrived: a transport failure, or an answer that could not be assembled at all.</summary>
    Error,

    /// <summary>The run this step belonged to was ended before the step completed.</summary>
    Interrupted
}
