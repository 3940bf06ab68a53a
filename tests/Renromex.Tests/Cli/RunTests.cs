/*
 * Drives the command-line run command end to end against a local HTTP server that each test
 * starts, with collections, environments and data written into a fresh temporary folder. Each test
 * calls RenromexProgram.RunAsync with arguments as a user would type them. It then checks the exit
 * code, the console text, the JSON or JUnit report, and the exact order of requests the server
 * heard. The exit codes checked are 0 when every step passed, 1 when one failed, and 2 when the
 * file could not be used. The collection constants use {{name}} placeholders, which the run fills
 * from the environment file, --env-var options or a data row.
 */
using System.Text.Json;
using System.Xml.Linq;
using Renromex.Tests.Support;

namespace Renromex.Tests.Cli;

public sealed class RunTests
{
    // Two requests: a saved assertion on the first, a pm.test on the second; {{variables}} in address, header and body.
    private const string Collection = """
        {"info":{"name":"Two","schema":"https://schema.getpostman.com/json/collection/v2.1.0/collection.json"},"renromex":{},
         "item":[
          {"name":"status","request":{"method":"GET","url":"{{base}}/status/{{code}}"},
           "renromex":{"assertions":[{"enabled":true,"subject":"status","selector":"","comparison":"equals","expected":"200"}]}},
          {"name":"echo","request":{"method":"POST","url":"{{base}}/echo/two","header":[{"key":"X-Tok","value":"{{tok}}"}],"body":{"mode":"raw","raw":"b={{tok}}"}},
           "event":[{"listen":"test","script":{"exec":["const sent = pm.response.json();","pm.test('substituted', () => pm.expect(sent.headers['x-tok'] + sent.body).to.eql('T0b=T0'));"]}}]}]}
        """;

    // Folder A's request fails unless {{code}} is 200; folder B's echoes {{user}}.
    private const string Folders = """
        {"info":{"name":"Folders"},"item":[
         {"name":"A","item":[{"name":"a","request":{"method":"GET","url":"{{base}}/status/{{code}}"},
          "event":[{"listen":"test","script":{"exec":["pm.test('ok', () => pm.response.to.have.status(200));"]}}]}]},
         {"name":"B","item":[{"name":"b","request":{"method":"GET","url":"{{base}}/echo/{{user}}"}}]}]}
        """;

    /// <summary>
    /// Runs one collection twice. In the first run the environment alone gives code 200, so both
    /// steps pass. In the second run --env-var sets code to 404, so only the first step's saved
    /// assertion fails.
    /// </summary>
    [Fact]
    public async Task A_collection_runs_with_its_environment_and_reports_every_step_passed_or_failed()
    {
        await using var server = await LocalServer.StartAsync();
        string folder = Folder();
        string collection = Write(folder, "two.json", Collection);
        // With the $$ prefix, interpolation needs double braces, so {{server.Address}} is filled
        // in here while the single braces stay literal JSON.
        string environment = Write(folder, "env.json",
            $$"""{"name":"Local","values":[{"key":"base","value":"{{server.Address}}"},{"key":"code","value":"200"},{"key":"tok","value":"T0"}]}""");
        // Both report paths sit in the same throwaway folder; the first run writes the JSON report
        // and the second writes the JUnit one.
        string json = Path.Combine(folder, "report.json"), junit = Path.Combine(folder, "report.xml");

        var passed = await RenromexProgram.RunAsync("run", collection, "-e", environment, "-r", "cli,json",
            "--reporter-json-export", json);

        Assert.Equal(0, passed.Code);
        // The cli reporter writes one line per step: a tick, the method, the name and, after two
        // spaces, the status.
        Assert.Contains("✓ GET status  200", passed.Output);
        Assert.Contains("✓ POST echo  200", passed.Output);
        using (var report = JsonDocument.Parse(File.ReadAllText(json)))
        {
            // The JSON report lists the steps in the order they ran, each with an outcome string.
            Assert.Equal(["passed", "passed"],
                report.RootElement.GetProperty("steps").EnumerateArray().Select(step => step.GetProperty("outcome").GetString()));
        }

        // The command line's variable goes over the environment's, and the saved assertion fails.
        var failed = await RenromexProgram.RunAsync("run", collection, "-e", environment, "--env-var", "code=404",
            "-r", "junit", "--reporter-junit-export", junit);

        Assert.Equal(1, failed.Code);
        // There is exactly one failure element, because code only feeds the first request's
        // address and the echo step still passes.
        var failure = Assert.Single(XDocument.Load(junit).Descendants("failure"));
        Assert.Equal("status", failure.Parent!.Attribute("name")!.Value);
        // The failure message spells out the saved assertion's subject, comparison and expected
        // value.
        Assert.Contains("Status equals 200", failure.Attribute("message")!.Value);
    }

    [Theory]
    [InlineData(new[] { "-d", "data.csv" }, 0, "/status/200 /echo/ann /status/200 /echo/bob")]
    [InlineData(new[] { "--env-var", "code=500", "--env-var", "user=x", "--bail" }, 1, "/status/500")]
    [InlineData(new[] { "--env-var", "code=500", "--env-var", "user=x", "--folder", "B" }, 0, "/echo/x")]
    public async Task Iteration_data_bail_and_folder_decide_which_requests_are_sent(string[] options, int code, string sent)
    {
        await using var server = await LocalServer.StartAsync();
        string folder = Folder();
        string collection = Write(folder, "folders.json", Folders);
        Write(folder, "data.csv", "code,user\n200,ann\n200,bob\n");
        // Only a .csv option is a file name; it is joined to the test's folder so the run reads
        // the data written just above.
        string[] rooted = [.. options.Select(option => option.EndsWith(".csv") ? Path.Combine(folder, option) : option)];

        // base always comes from the command line, and each case's options follow it.
        var run = await RenromexProgram.RunAsync(["run", collection, "--env-var", $"base={server.Address}", .. rooted]);

        Assert.Equal(code, run.Code);
        // With the data file, the collection runs once per row and sends both requests each time:
        // first with ann, then with bob. With --bail, the first request gets 500, fails its test
        // and nothing more is sent. With --folder B, only b is sent, so code 500 never matters and
        // the exit is 0.
        Assert.Equal(sent.Split(' ').Select(path => "GET " + path), server.Heard);
    }

    [Fact]
    public async Task An_unreadable_file_and_a_file_that_is_no_collection_exit_2_each_with_its_message()
    {
        string folder = Folder();
        string locked = Write(folder, "locked.json", Folders);
        string other = Write(folder, "other.json", """{"hello":"world"}""");

        // An exclusive hold makes the file unreadable to the run, whoever runs the test.
        (int Code, string Output, string Error) unreadable;
        // The exclusive hold lasts for the whole run, because the run is awaited inside the using
        // block.
        using (new FileStream(locked, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            unreadable = await RenromexProgram.RunAsync("run", locked);
        }
        var notACollection = await RenromexProgram.RunAsync("run", other);

        // Neither case writes to standard output; Trim drops the line break that follows the error
        // message.
        Assert.Equal((2, "", $"Could not read {locked}."), (unreadable.Code, unreadable.Output, unreadable.Error.Trim()));
        Assert.Equal((2, "", $"{other} is not a collection that Renromex can import."),
            (notACollection.Code, notACollection.Output, notACollection.Error.Trim()));
    }

    /// <summary>
    /// Each call makes a new folder named by a GUID in N format, so tests do not share files.
    /// </summary>
    private static string Folder() =>
        Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"renromex-run-{Guid.NewGuid():N}")).FullName;

    private static string Write(string folder, string name, string text)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, text);
        return path;
    }
}
