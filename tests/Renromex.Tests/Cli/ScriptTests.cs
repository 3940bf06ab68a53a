/*
 * Checks how collection, folder and request scripts behave when the command-line runner executes
 * them against a local server, reading the results back from the JSON report. Both tests go
 * through RunAsync. RunAsync writes the collection to a fresh folder, passes base on the command
 * line and lets a test change the service container before the run. It then flattens each report
 * step into one line of text. The first test traces script order, variables carried between
 * requests, modules that can and cannot be required, and syntax errors. The second shows a time
 * limit stopping an endless script without ending the run.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Renromex.Tests.Support;
using SylaZa.Application.Scripts;

namespace Renromex.Tests.Cli;

public sealed class ScriptTests
{
    // The collection's, the folder's and the request's scripts leave their mark in turn; the token the first
    // request's test keeps in the environment opens the second; the third's address, changed by its pre-request
    // script, fails its expectation; then the modules (AVAILABLE stands for ScriptModules.Available) and two syntax errors.
    private const string Chain = """
        {"info":{"name":"Chain"},
         "event":[{"listen":"prerequest","script":{"exec":["pm.collectionVariables.set('trail', 'C');"]}},
                  {"listen":"test","script":{"exec":["pm.collectionVariables.set('trail', pm.collectionVariables.get('trail') + 'c');"]}}],
         "item":[
          {"name":"Auth","event":[{"listen":"prerequest","script":{"exec":["pm.collectionVariables.set('trail', pm.collectionVariables.get('trail') + 'F');"]}},
                                  {"listen":"test","script":{"exec":["pm.collectionVariables.set('trail', pm.collectionVariables.get('trail') + 'f');"]}}],
           "item":[{"name":"token","request":{"method":"GET","url":"{{base}}/token"},
            "event":[{"listen":"prerequest","script":{"exec":["pm.collectionVariables.set('trail', pm.collectionVariables.get('trail') + 'R');"]}},
                     {"listen":"test","script":{"exec":["pm.environment.set('token', pm.response.json().token);",
                       "pm.test('outermost first', () => pm.expect(pm.collectionVariables.get('trail')).to.equal('CFRcf'));"]}}]}]},
          {"name":"secured","request":{"method":"GET","url":"{{base}}/secured","header":[{"key":"Authorization","value":"Bearer {{token}}"}]},
           "event":[{"listen":"test","script":{"exec":["pm.test('let in', () => pm.response.to.have.status(200));"]}}]},
          {"name":"missing","request":{"method":"GET","url":"{{base}}/status/200"},
           "event":[{"listen":"prerequest","script":{"exec":["pm.request.url = pm.request.url.toString().replace('/200', '/404');"]}},
                    {"listen":"test","script":{"exec":["pm.test('found', () => pm.expect(pm.response.code, 'the status').to.equal(200));"]}}]},
          {"name":"modules","request":{"method":"GET","url":"{{base}}/echo/modules"},
           "event":[{"listen":"test","script":{"exec":["const _ = require('lodash'), moment = require('moment');",
             "pm.test('lodash', () => pm.expect(_.chunk([1, 2, 3], 2)).to.eql([[1, 2], [3]]));",
             "pm.test('moment', () => pm.expect(moment.utc('2024-01-31').add(1, 'month').format('YYYY-MM-DD')).to.equal('2024-02-29'));",
             "let refused; try { require('fs'); } catch (error) { refused = error.renromexRefusal + ': ' + error.message; }",
             "pm.test('fs', () => pm.expect(refused).to.equal(\"ModuleNotAvailable: Cannot find module 'fs'\"));",
             "pm.test('all', () => pm.expect(AVAILABLE.filter(name => !require(name))).to.eql([]));"]}}]},
          {"name":"broken test","request":{"method":"GET","url":"{{base}}/echo/broken"},
           "event":[{"listen":"test","script":{"exec":["var fine = 1;","var = 2;"]}}]},
          {"name":"broken pre-request","request":{"method":"GET","url":"{{base}}/echo/unsent"},
           "event":[{"listen":"prerequest","script":{"exec":["pm.request.url = ;"]}}]}]}
        """;

    /// <summary>
    /// A test script that loops forever, followed by a plain request that must still be sent.
    /// </summary>
    private const string Endless = """
        {"info":{"name":"Endless"},"item":[
          {"name":"endless","request":{"method":"GET","url":"{{base}}/echo/endless"},
           "event":[{"listen":"test","script":{"exec":["while (true) {}"]}}]},
          {"name":"after","request":{"method":"GET","url":"{{base}}/echo/after"}}]}
        """;

    /// <summary>
    /// The trail variable records the order of scripts. Before the request, the collection adds C,
    /// the folder F and the request R. After the response, the collection's test adds c and the
    /// folder's test adds f. Only then does the request's own test read CFRcf.
    /// </summary>
    [Fact]
    public async Task Scripts_run_outermost_first_carry_variables_on_load_the_shipped_modules_and_report_failures_and_syntax_errors()
    {
        await using var server = await LocalServer.StartAsync();
        // Turns the module names into a JavaScript array literal for the all test; names a and b
        // give "['a', 'b']".
        string available = "[" + string.Join(", ", ScriptModules.Available.Select(name => $"'{name}'")) + "]";

        // The arrange action leaves the services alone, so the default script limits apply.
        var (steps, code) = await RunAsync(server, Chain.Replace("AVAILABLE", available), static _ => { });

        Assert.Equal(1, code);
        // missing fails because its pre-request script rewrote /200 to /404. broken test is still
        // sent and its unparsable test script becomes a failure. broken pre-request ends in error
        // before anything is sent.
        Assert.Equal(["token: passed outermost first", "secured: passed let in", "missing: failed found AssertionError: the status: expected 404 to equal 200",
                      "modules: passed lodash moment fs all", "broken test: failed Script error Unexpected token '=' (line 2)",
                      "broken pre-request: error Script error: Unexpected token ';'"], steps);
        // There is no /echo/unsent, because a pre-request script that cannot be parsed keeps its
        // request from going out. The secured call gets 200 only because the token stored by the
        // first request's test fills its Authorization header.
        Assert.Equal(["GET /token", "GET /secured", "GET /status/404", "GET /echo/modules", "GET /echo/broken"], server.Heard);
    }

    [Fact]
    public async Task A_script_that_never_ends_stops_at_the_time_limit_and_the_run_goes_on()
    {
        await using var server = await LocalServer.StartAsync();
        // The limit the script runner is handed by the container in place of ScriptLimits.Default's five seconds.
        var limit = ScriptLimits.Default with { Duration = TimeSpan.FromSeconds(1) };
        var started = DateTime.UtcNow;

        // The limit is registered as a singleton, which the runner is handed in place of the
        // default.
        var (steps, code) = await RunAsync(server, Endless, services => services.AddSingleton(limit));

        Assert.Equal(1, code);
        // endless's test script is cut off and reported as a script error, and after is still sent
        // and passes.
        Assert.Equal(["endless: failed Script error", "after: passed"], steps);
        // At least the one-second limit must pass; the extra ten seconds leave room for starting
        // the run while still proving the loop did not run on.
        Assert.InRange(DateTime.UtcNow - started, limit.Duration, limit.Duration + TimeSpan.FromSeconds(10));
    }

    /// <summary>Runs the collection against the server and reads each step of its JSON report as
    /// "name: outcome" followed by its tests, or the failure that kept it from being sent.</summary>
    private static async Task<(string[] Steps, int Code)> RunAsync(LocalServer server, string collection, Action<IServiceCollection> arrange)
    {
        // Each run gets its own GUID-named folder under TemporaryAppData.Folder for the collection
        // and its report.
        string folder = Path.Combine(TemporaryAppData.Folder, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "collection.json"), json = Path.Combine(folder, "report.json");
        await File.WriteAllTextAsync(file, collection);

        // arrange is handed to the program so a test can change services before the run starts.
        var run = await RenromexProgram.RunAsync(arrange, "run", file, "--env-var", $"base={server.Address}", "-r", "json", "--reporter-json-export", json);

        using var report = JsonDocument.Parse(await File.ReadAllTextAsync(json));
        // Builds "name: outcome", then any failure, then each test's name and message, drops null
        // and empty parts, and joins the rest with spaces. For example, a failed step missing
        // whose test found has message AssertionError: x gives "missing: failed found
        // AssertionError: x".
        string[] steps = [.. report.RootElement.GetProperty("steps").EnumerateArray().Select(step => string.Join(' ',
            new[] { $"{step.GetProperty("name").GetString()}: {step.GetProperty("outcome").GetString()}", step.TryGetProperty("failure", out var failure) ? failure.GetString() : null }
                .Concat(step.TryGetProperty("tests", out var tests) ? tests.EnumerateArray().SelectMany(test => new[] { test.GetProperty("name").GetString(), test.TryGetProperty("message", out var message) ? message.GetString() : null }) : [])
                .Where(part => !string.IsNullOrEmpty(part))))];
        return (steps, run.Code);
    }
}
