using Microsoft.Extensions.DependencyInjection;
using SylaZa.Cli;

namespace Renromex.Tests.Support;

/// <summary>Runs <c>renromex</c> as <c>Program.Main</c> does, with writers of the test's own.</summary>
internal static class RenromexProgram
{
    public static async Task<(int Code, string Output, string Error)> RunAsync(params string[] args)
    {
        var output = new StringWriter();
        var error = new StringWriter();
        int code = await RenromexCommandLine.RunAsync(
            args,
            new CommandLineConsole { Output = output, Error = error, Color = false },
            static (IServiceCollection _) => { },
            CancellationToken.None);
        return (code, output.ToString(), error.ToString());
    }
}
