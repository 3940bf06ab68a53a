/*
 * Starts the command line. It sets the console to UTF-8, then passes the arguments, the console's
 * writers and a colour setting to RenromexCommandLine.RunAsync. The number that call's task
 * returns becomes the process exit code.
 */
using Microsoft.Extensions.DependencyInjection;
using SylaZa.Cli.Sending;

namespace SylaZa.Cli;

internal static class Program
{
    public static Task<int> Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;

        // Colour is on only when standard output is not redirected and NO_COLOR is not set at all;
        // any value of NO_COLOR turns it off.
        return RenromexCommandLine.RunAsync(args,
                                        new CommandLineConsole
                                            {
                                                Output = Console.Out,
                                                Error = Console.Error,
                                                Color = !Console.IsOutputRedirected &&
                                                        Environment.GetEnvironmentVariable("NO_COLOR") is null
                                            },
                                        _ => { },
                                        CancellationToken.None);
    }
}
