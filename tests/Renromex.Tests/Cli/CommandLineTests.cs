/*
 * Runs the command-line program and checks its exit code, standard output and error writer. Help
 * on run must show the usage, the file argument and each option with a description. Bad input must
 * exit with 2 and write only to the error writer.
 */
using Renromex.Tests.Support;

namespace Renromex.Tests.Cli;

public sealed class CommandLineTests
{
    [Fact]
    public async Task Help_on_run_lists_its_argument_and_every_option_with_its_description()
    {
        var (code, output, error) = await RenromexProgram.RunAsync("run", "--help");

        Assert.Equal(0, code);
        Assert.Empty(error);
        Assert.Contains("Usage:", output);
        string[] lines = output.Split('\n');
        Assert.Contains(lines, line => line.Trim().StartsWith("<file>", StringComparison.Ordinal) && line.Trim().Length > "<file>".Length + 4);
        foreach (string option in new[]
                 {
                     "--environment", "--globals", "--env-var", "--iteration-data", "--iteration-count", "--folder",
                     "--delay-request", "--bail", "--insecure", "--proxy", "--ca-cert", "--ssl-client-cert",
                     "--ssl-client-key", "--ssl-client-passphrase", "--timeout-request", "--reporters",
                     "--reporter-json-export", "--reporter-junit-export", "--no-color",
                 })
        {
            // Each option's row holds its label, then its description in the column after two spaces.
            string row = Assert.Single(lines, line => line.Split("  ", StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.Split(' ', ',').Contains(option) == true);
            // A row such as "--bail  text" splits on the double space into the label and the
            // description; a row that gives a single piece has no description.
            Assert.True(row.Trim().Split("  ", StringSplitOptions.RemoveEmptyEntries).Length >= 2, $"{option} has no description: '{row}'");
        }

        Assert.DoesNotContain("Cli_", output);
    }

    [Fact]
    public async Task An_unknown_option_exits_2_with_the_error_and_the_run_help_on_the_error_writer()
    {
        var (code, output, error) = await RenromexProgram.RunAsync("run", "collection.json", "--no-such-option");

        Assert.Equal(2, code);
        Assert.Empty(output);
        Assert.Contains("--no-such-option", error);
        // One of run's options showing up here shows that the run help was written to the error
        // writer as well.
        Assert.Contains("--iteration-data", error);
    }

    [Fact]
    public async Task A_missing_collection_file_exits_2_naming_the_file()
    {
        // The "N" form of a new GUID is 32 hex digits with no hyphens, so the name is one that no
        // earlier run left behind.
        string missing = Path.Combine(Path.GetTempPath(), $"renromex-missing-{Guid.NewGuid():N}.json");

        var (code, output, error) = await RenromexProgram.RunAsync("run", missing);

        Assert.Equal(2, code);
        Assert.Empty(output);
        Assert.Contains(missing, error);
    }
}
