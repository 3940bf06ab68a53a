namespace SylaZa.Domain.Runs;

/// <summary>
/// Provides named error constructors for the facts of a configuration for the
/// running of a collection.
/// </summary>
public static class RunErrors
{
    /// <summary>The field a configuration whose repeat count is out holds it in.</summary>
    public const string IterationsField = "iterations";

    /// <summary>The field a configuration whose delay is out holds it in.</summary>
    public const string DelayField = "delay";

    /// <summary>
    /// Returns the error for a configuration that does not repeat between 1 and
    /// 100 times.
    /// </summary>
    public static Jalronor.Sdk.Domain.Error IterationsOutOfRange { get; } = new Jalronor.Sdk.Domain.Error
    {
        Code = "run.iterations-out-of-range",
        Message = "A run repeats its requests from 1 to 100 times.",
        Subjects = ["iterations"],
    };

    /// <summary>
    /// Returns the error for a file of data with no lines to repeat or more than
    /// <see cref="IterationData.MaximumRows"/>.
    /// </summary>
    public static Jalronor.Sdk.Domain.Error DataRowsOutOfRange { get; } = new Jalronor.Sdk.Domain.Error
    {
        Code = "run.data-rows-out-of-range",
        Message = $"A file of data has from 1 to {IterationData.MaximumRows} lines.",
        Subjects = ["iterations"],
    };

    /// <summary>
    /// Returns the error for a configuration that asks to repeat a content
    /// other than the file's count while it reads a file of data.
    /// </summary>
    /// <remarks>
    /// The count is the file's count and not a number the configuration
    /// chose: the report's rows must be the file's.
    /// </remarks>
    public static Jalronor.Sdk.Domain.Error IterationsOfTheData { get; } = new Jalronor.Sdk.Domain.Error
    {
        Code = "run.iterations-of-the-data",
        Message = "A run that reads a file of data repeats its requests once by line of the file.",
        Subjects = ["iterations"],
    };

    /// <summary>
    /// Returns the error for a configuration that does not wait between 0 and
    /// 10000 milliseconds.
    /// </summary>
    public static Jalronor.Sdk.Domain.Error DelayOutOfRange { get; } = new Jalronor.Sdk.Domain.Error
    {
        Code = "run.delay-out-of-range",
        Message = "A run waits from 0 to 10000 milliseconds between its requests.",
        Subjects = [DelayField],
    };
}
