using Microsoft.Extensions.DependencyInjection;
using SylaZa.Cli;

namespace Renromex.Tests.Support;

/// <summary>Runs <c>renromex</c> as <c>Program.Main</c> does, with writers of the test's own.</summary>
internal static class RenromexProgram
{
    public static Task<(int Code, string Output, string Error)> RunAsync(params string[] args) => RunAsync(static _ => { }, args);

    /// <summary>Runs it with registrations of the test's own made before the program's (<c>Program.Main</c> makes none).</summary>
    public static async Task<(int Code, string Output, string Error)> RunAsync(Action<IServiceCollection> arrange, params string[] args)
    {
        var output = new StringWriter();
        var error = new StringWriter();
        int code = await RenromexCommandLine.RunAsync(
            args,
            new CommandLineConsole { Output = output, Error = error, Color = false },
            arrange,
            CancellationToken.None);
        return (code, output.ToString(), error.ToString());
    }
}
