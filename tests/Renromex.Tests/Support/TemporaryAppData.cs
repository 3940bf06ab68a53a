using System.Runtime.CompilerServices;

namespace Renromex.Tests.Support;

/// <summary>Points the app data folder of everything the tests compose at a temporary folder of their own.</summary>
internal static class TemporaryAppData
{
    public static string Folder { get; } = Path.Combine(Path.GetTempPath(), $"renromex-tests-{Guid.NewGuid():N}");

    [ModuleInitializer]
    internal static void PointAtIt() => Environment.SetEnvironmentVariable("RENROMEX_APP_DATA", Folder);
}
