using Microsoft.Extensions.Logging;

namespace SylaZa.Infrastructure.Cookies;

/// <summary>The log messages of the cookie jar store, one logging method per message.</summary>
internal static partial class CookieJarFilesLog
{
    /// <summary>
    /// A collection's cookie jar file could not be deleted: the jar is left where it is.
    /// </summary>
    [LoggerMessage(EventId = 1, Level = LogLevel.Warning, Message = "The cookies at {Path} could not be deleted, and are left where they are.")]
    public static partial void Undeleted(ILogger log, string path, Exception exception);
}
