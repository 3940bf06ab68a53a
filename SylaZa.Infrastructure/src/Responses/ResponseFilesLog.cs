/*
 * Declares one logging event, a warning for a stored response file that could not be deleted.
 */
using Microsoft.Extensions.Logging;

namespace SylaZa.Infrastructure.Responses;

/// <summary>Logging events of the response file storage.</summary>
internal static partial class ResponseFilesLog
{
    /// <summary>
    /// The logging source generator writes this method's body; path fills the {Path} placeholder,
    /// and the exception is attached to the entry.
    /// </summary>
    [LoggerMessage(EventId = 1, Level = LogLevel.Warning,
        Message = "The response at {Path} could not be deleted, and is left where it is.")]
    public static partial void Undeleted(ILogger log, string path, Exception exception);
}
