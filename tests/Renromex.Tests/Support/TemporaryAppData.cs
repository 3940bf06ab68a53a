using System.Runtime.CompilerServices;

// The desktop tests each start the app and drive its screens with bUnit; run side by side on a small machine they
// starve each other's renderers, so the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renromex.Tests.Support;

/// <summary>Points the app data folder of everything the tests compose at a temporary folder of their own.</summary>
internal static class TemporaryAppData
{
    public static string Folder { get; } = Path.Combine(Path.GetTempPath(), $"renromex-tests-{Guid.NewGuid():N}");

    [ModuleInitializer]
    internal static void PointAtIt() => Environment.SetEnvironmentVariable("RENROMEX_APP_DATA", Folder);
}
