/*
 * Drives GraphQL request bodies in the desktop app end to end against a local GraphQL server that
 * each test starts and disposes. Each test saves a collection with one POST request through the
 * app's dispatcher, then either renders the collection screen with bUnit and works the body
 * editor, or sends GraphQL commands and queries to the dispatcher directly. Introspection has to
 * run before schema-based completion and validation can give answers, and the schema it fetches is
 * stored per collection and request. The server records every body it hears so a test can check
 * what was sent.
 */
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.GraphQl;
using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Contracts.GraphQl;
using SylaZa.Contracts.Requests;
using SylaZa.Ui.Screens.Collection;

namespace Renromex.Tests.Desktop;

/// <summary>A request whose body is GraphQL, in the desktop app, against <see cref="GraphQlServer"/>.</summary>
public sealed class GraphQlTests
{
    /// <summary>
    /// How long each WaitForAssertion keeps retrying before it fails; the app does its work
    /// asynchronously, so the markup changes some time after an action.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);

    [Fact]
    public async Task Fetching_the_schema_shows_it_in_the_body_editor_and_keeps_it_for_the_request()
    {
        // The schema is fetched through the button and then read back from a second app over the
        // same folder, which shows it was stored and not only shown.
        await using var server = await GraphQlServer.StartAsync();
        string folder = DesktopApp.NewFolder();
        Guid shop, book;
        await using (var app = await DesktopApp.StartAsync(folder))
        {
            (shop, book) = await SavedAsync(app, server.Address + "/graphql", "{ books { id } }", string.Empty);
            await using var screens = Screens.Of(app);
            var screen = await ShowTheBodyAsync(screens, shop);

            await OnAsync(screen, "[data-action=fetch-schema]", button => button.Click());

            // Five is the type count of the server's schema: Query, Book, ID, String and Boolean.
            screen.WaitForAssertion(() => Assert.Equal("5", screen.Find(".request-body-graphql-schema").GetAttribute("data-types")), Patience);
        }

        await using var again = await DesktopApp.StartAsync(folder);
        // Reading the schema back from the second app over the same folder shows it is kept across
        // restarts.
        GraphQlSchemaSummary? kept = await again.Dispatcher.QueryAsync(new GetGraphQlSchema(shop, book), default);
        Assert.Equal(5, kept?.TypeCount);
    }

    [Fact]
    public async Task The_query_editor_marks_the_problems_and_completes_from_the_schema_as_one_types()
    {
        await using var server = await GraphQlServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        var (shop, book) = await SavedAsync(app, server.Address + "/graphql", "{ books { id } }", string.Empty);
        // Completion and problem marking read the stored schema, so it is fetched before the
        // screen is shown.
        await IntrospectAsync(app, shop, book, server.Address + "/graphql");
        await using var screens = Screens.Of(app);
        // The caret sits just after "ti" inside the book selection, where completion should offer
        // title.
        const string typed = "query Book($id: ID!) {\n  book(id: $id) {\n    ti";
        // The editor reads the caret through this JavaScript module; the mock answers with both
        // ends of the selection at the end of the typed text, so completion works at that point.
        screens.JSInterop.SetupModule("./_content/Jalronor.Sdk.Ui/kit.js").Setup<int[]>("caret", _ => true).SetResult([typed.Length, typed.Length]);
        var screen = await ShowTheBodyAsync(screens, shop);

        // Two faults at once: the misspelled field, and book used without its required id
        // argument.
        await OnAsync(screen, ".request-body-query textarea", query => query.Input("{\n  book { titel }\n}"));
        screen.WaitForAssertion(() =>
        {
            string problems = screen.Find(".request-body-query .code-editor-problems").TextContent;
            Assert.Contains("titel", problems);
            Assert.Contains("needs the argument id", problems);
        }, Patience);

        await OnAsync(screen, ".request-body-query textarea", query => query.Input(typed));
        // Ctrl+Space asks the editor for completions at the caret.
        await OnAsync(screen, ".request-body-query textarea", query => query.KeyDown(new KeyboardEventArgs { Key = " ", CtrlKey = true }));
        screen.WaitForAssertion(() => Assert.Contains(screen.FindAll(".request-body-query .code-editor-completion button"), option => option.TextContent.Trim().StartsWith("title")), Patience);
        await screen.InvokeAsync(() => screen.FindAll(".request-body-query .code-editor-completion button").First(option => option.TextContent.Trim().StartsWith("title")).Click());

        // Picking the option replaces the partial "ti" with "title", so the text now ends with the
        // full field name on its indented line.
        screen.WaitForAssertion(() => Assert.EndsWith("\n    title", screen.Find(".request-body-query textarea").GetAttribute("value")), Patience);
    }

    [Fact]
    public async Task Sending_the_query_with_the_variables_typed_shows_the_answer()
    {
        await using var server = await GraphQlServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        // The saved variables ask for book 2; the typed ones below ask for book 1, so the answer
        // Dune shows the typed variables were sent and not the saved ones.
        var (shop, _) = await SavedAsync(app, server.Address + "/graphql", "query Book($id: ID!) { book(id: $id) { title } }", "{ \"id\": \"2\" }");
        await using var screens = Screens.Of(app);
        var screen = await ShowTheBodyAsync(screens, shop);

        await OnAsync(screen, ".request-body-variables textarea", variables => variables.Input("{ \"id\": \"1\" }"));
        await OnAsync(screen, "[data-action=send]", button => button.Click());

        // The answer shows up in a read-only text area, so any textarea holding Dune counts.
        screen.WaitForAssertion(() => Assert.Contains(screen.FindAll("textarea"), area => area.GetAttribute("value")?.Contains("Dune") == true), Patience);
        // Either JSON spacing is accepted, since the serializer may or may not put a space after
        // the colon.
        Assert.Contains(server.Heard, body => body.Contains("\"id\": \"1\"") || body.Contains("\"id\":\"1\""));
    }

    [Fact]
    public async Task Introspection_gives_the_schema_that_completion_then_reads()
    {
        await using var server = await GraphQlServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        var (shop, book) = await SavedAsync(app, server.Address + "/graphql", string.Empty, string.Empty);
        // The caret is put at the end of the text, as End works it out.
        async Task<GraphQlSuggestions?> Suggest(string query) =>
            await app.Dispatcher.QueryAsync(new SuggestGraphQl(query, End(query), shop, book), default);

        // With no schema stored yet, completion gives no answer and validation finds nothing, not
        // even the misspelled field.
        Assert.Null(await Suggest("{ "));
        Assert.Empty(await app.Dispatcher.QueryAsync(new ValidateGraphQl("{ titel }", shop, book), default) ?? []);

        IntrospectionAnswer answer = await IntrospectAsync(app, shop, book, server.Address + "/graphql");

        Assert.Equal(5, answer.Schema?.TypeCount);
        // The root fields of the Query type.
        Assert.Equal(["book", "books"], Labels(await Suggest("{ ")));
        Assert.Equal(["id", "title"], Labels(await Suggest("{ books { ")));
        // An alias in front of a field still gives completion from that field's type, here Book.
        Assert.Equal(["id", "title"], Labels(await Suggest("{ first: book(id: 1) { ")));
        // Inside the argument list of book the one argument is offered, and choosing it inserts
        // its name, a colon and a space.
        Assert.Equal("id: ", Assert.Single((await Suggest("{ book("))!.Options).Insert);
        Assert.Contains("Book", Labels(await Suggest("fragment F on ")));
        // At an argument value, the operation's declared variables are offered.
        Assert.Contains("$id", Labels(await Suggest("query Book($id: ID!) { book(id: ")));
        string query = "query Book($id: ID!) { book(id: $id) { title } }";
        // Completion for the variables JSON reads the declared variables of the given query, not
        // the schema, so no collection or request is passed.
        GraphQlSuggestions? variables = await app.Dispatcher.QueryAsync(new SuggestGraphQlVariables("{ ", End("{ "), query), default);
        Assert.Equal(["id"], Labels(variables));
        // The same misspelled field that passed before introspection is now an unknown field.
        Assert.Equal(GraphQlProblemKind.UnknownField, Assert.Single(await app.Dispatcher.QueryAsync(new ValidateGraphQl("{ titel }", shop, book), default) ?? []).Kind);
    }

    [Fact]
    public async Task Each_validation_rule_marks_its_case_and_a_good_query_passes()
    {
        await using var server = await GraphQlServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        var (shop, book) = await SavedAsync(app, server.Address + "/graphql", string.Empty, string.Empty);
        await IntrospectAsync(app, shop, book, server.Address + "/graphql");
        async Task<IReadOnlyList<GraphQlProblem>> Validate(string query) =>
            await app.Dispatcher.QueryAsync(new ValidateGraphQl(query, shop, book), default) ?? [];

        (string Query, GraphQlProblemKind Kind, int Line, int Column)[] cases =
        [
            ("{\n  books { id ", GraphQlProblemKind.Syntax, 2, 14),
            ("{\n  books { isbn }\n}", GraphQlProblemKind.UnknownField, 2, 11),
            ("{\n  book { title }\n}", GraphQlProblemKind.MissingArgument, 2, 3),
            ("query {\n  book(id: $id) { title }\n}", GraphQlProblemKind.UndeclaredVariable, 2, 12),
        ];
        foreach (var (query, kind, line, column) in cases)
        {
            // Each broken query should give exactly one problem, at the start of the part in
            // fault.
            GraphQlProblem problem = Assert.Single(await Validate(query));
            Assert.Equal((kind, line, column), (problem.Kind, problem.Start.Line, problem.Start.Column));
        }

        // A declared variable, the required argument and a fragment spread on the right type
        // together make a query with no problems.
        Assert.Empty(await Validate("query Book($id: ID!) {\n  book(id: $id) { ...F }\n}\nfragment F on Book { id title }"));
    }

    [Fact]
    public async Task A_refused_introspection_says_why_and_keeps_no_schema()
    {
        await using var server = await GraphQlServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        var (shop, book) = await SavedAsync(app, server.Address + "/graphql", string.Empty, string.Empty);

        // The server answers /closed with a GraphQL errors envelope and no data, and maps no
        // handler to /missing, so the framework answers it with 404.
        IntrospectionRefusal? closed = (await IntrospectAsync(app, shop, book, server.Address + "/closed")).Refusal;
        IntrospectionRefusal? missing = (await IntrospectAsync(app, shop, book, server.Address + "/missing")).Refusal;
        // Nothing is expected to answer on port 1, so the request fails once sent; "not an
        // address" cannot be sent at all.
        IntrospectionRefusal? unheard = (await IntrospectAsync(app, shop, book, "http://127.0.0.1:1/graphql")).Refusal;
        IntrospectionRefusal? unsent = (await IntrospectAsync(app, shop, book, "not an address")).Refusal;

        Assert.Equal((IntrospectionRefusalReason.NoSchema, "Introspection is disabled"), (closed?.Reason, closed?.Message));
        Assert.Equal((IntrospectionRefusalReason.NoSchema, 404), (missing?.Reason, missing?.StatusCode));
        Assert.Equal(IntrospectionRefusalReason.Failed, unheard?.Reason);
        Assert.Equal(IntrospectionRefusalReason.NotSent, unsent?.Reason);
        // After these four refusals no schema is stored for the request.
        Assert.Null(await app.Dispatcher.QueryAsync(new GetGraphQlSchema(shop, book), default));
    }

    /// <summary>A collection holding one saved POST request with a GraphQL body.</summary>
    private static async Task<(Guid Collection, Guid Request)> SavedAsync(DesktopApp app, string url, string query, string variables)
    {
        // The collection and the request are made first, since saving needs both ids.
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        Guid book = (await app.Dispatcher.SendAsync(new CreateRequest(shop, null, "Book"))).CreatedId!.Value;
        await app.Dispatcher.SendAsync(new SaveRequest(shop, book, Draft(url, query, variables)));
        return (shop, book);
    }

    /// <summary>
    /// Every request here is a POST whose body type is GraphQL; the query and the variables are
    /// kept as separate texts.
    /// </summary>
    private static RequestDraft Draft(string url, string query, string variables) => new()
    {
        Method = RequestMethod.Post,
        Url = url,
        Body = new BodyDraft { Type = BodyType.GraphQl, GraphQlQuery = query, GraphQlVariables = variables },
    };

    /// <summary>
    /// The URL comes from the draft passed along, not from the saved request, so a test can point
    /// introspection at another path or address while the ids stay the same.
    /// </summary>
    private static Task<IntrospectionAnswer> IntrospectAsync(DesktopApp app, Guid collection, Guid request, string url) =>
        app.Dispatcher.SendAsync(new IntrospectGraphQlSchema(collection, request, Draft(url, string.Empty, string.Empty)));

    /// <summary>
    /// The caret position at the end of the text, 1-based. For "{ " there is no newline, so Line is
    /// 1 and LastIndexOf gives -1, making Column 2 - (-1) = 3, one past the last character; for
    /// "a\nbc" Line is 2 and Column is 4 - 1 = 3.
    /// </summary>
    private static GraphQlPosition End(string text) => new()
    {
        Line = text.Count(character => character == '\n') + 1,
        Column = text.Length - text.LastIndexOf('\n'),
    };

    /// <summary>
    /// No suggestions at all give an empty array, so assertions compare against [] and not null.
    /// </summary>
    private static string[] Labels(GraphQlSuggestions? suggestions) => [.. suggestions?.Options.Select(option => option.Label) ?? []];

    /// <summary>The collection's screen with its one request open on its body.</summary>
    private static async Task<IRenderedComponent<CollectionScreen>> ShowTheBodyAsync(BunitContext screens, Guid collection)
    {
        // The screen renders for one collection; the steps below open its tool window, the request
        // and then the body section in order, waiting for each to appear before the next.
        var screen = screens.Render<CollectionScreen>(parameters => parameters.Add(shown => shown.Id, collection));
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll("[data-tool-window=collection]")), Patience);
        // The tool window is clicked only when it is not already pressed, so one that is open is
        // left as it is.
        if (screen.Find("[data-tool-window=collection]").GetAttribute("aria-pressed") != "true")
        {
            await OnAsync(screen, "[data-tool-window=collection]", shown => shown.Click());
        }

        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll("[role=treeitem]")), Patience);
        // Double-clicking the tree row opens the collection's only request.
        await OnAsync(screen, "[role=treeitem]", row => row.DoubleClick());
        // The body tab's id starts with request-sections and ends with -body, so both ends are
        // matched.
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll("[id^=request-sections][id$=-body]")), Patience);
        await OnAsync(screen, "[id^=request-sections][id$=-body]", tab => tab.Click());
        // The GraphQL body editor appears only once the body tab is shown for a request whose body
        // type is GraphQL.
        screen.WaitForAssertion(() => Assert.NotEmpty(screen.FindAll(".request-body-graphql")), Patience);
        return screen;
    }

    /// <summary>Does <paramref name="act"/> on what <paramref name="selector"/> finds, with no render between.</summary>
    private static Task OnAsync(IRenderedComponent<CollectionScreen> screen, string selector, Action<AngleSharp.Dom.IElement> act) =>
        screen.InvokeAsync(() => act(screen.Find(selector)));

    /// <summary>A small GraphQL server on 127.0.0.1 that the test starts: <c>/graphql</c> answers introspection from a
    /// fixed schema (a query type with <c>book(id: ID!)</c> and <c>books</c>, over <c>Book { id title }</c>) and the
    /// <c>book</c> query by its <c>id</c> variable; <c>/closed</c> refuses introspection in a GraphQL errors envelope.</summary>
    private sealed class GraphQlServer : IAsyncDisposable
    {
        /// <summary>
        /// Book titles by id, as served for the book query.
        /// </summary>
        private static readonly Dictionary<string, string> Books = new() { ["1"] = "Dune", ["2"] = "Emma" };

        private readonly WebApplication _app;

        /// <summary>
        /// Built only by StartAsync, once the server is listening and its address is known.
        /// </summary>
        private GraphQlServer(WebApplication app, string address)
        {
            _app = app;
            Address = address;
        }

        public string Address { get; }

        /// <summary>Every request body heard.</summary>
        public List<string> Heard { get; } = [];

        /// <summary>
        /// Port 0 lets the system pick a free port, so several servers can run at once; the address
        /// actually bound is read back after start.
        /// </summary>
        public static async Task<GraphQlServer> StartAsync()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var app = builder.Build();
            // The handler reads this variable when a request comes in; requests only come once the
            // caller has the address, which happens after it is set below.
            GraphQlServer? server = null;
            app.MapPost("/graphql", async (HttpContext context) =>
            {
                using var reader = new StreamReader(context.Request.Body);
                string body = await reader.ReadToEndAsync();
                // Handlers can run at the same time on different threads and List is not
                // thread-safe, so adding to it takes the lock.
                lock (server!.Heard)
                {
                    server.Heard.Add(body);
                }

                JsonNode? request = JsonNode.Parse(body);
                string query = request?["query"]?.GetValue<string>() ?? string.Empty;
                // Any query that mentions __schema is taken as introspection and gets the fixed
                // schema; everything else is taken as the book query.
                if (query.Contains("__schema", StringComparison.Ordinal))
                {
                    return Results.Text(new JsonObject { ["data"] = new JsonObject { ["__schema"] = Schema() } }.ToJsonString(), "application/json");
                }

                // A missing or unknown id makes book null in the answer instead of failing the
                // request.
                string? id = request?["variables"]?["id"]?.GetValue<string>();
                JsonNode? book = id is not null && Books.TryGetValue(id, out string? title) ? new JsonObject { ["id"] = id, ["title"] = title } : null;
                return Results.Text(new JsonObject { ["data"] = new JsonObject { ["book"] = book } }.ToJsonString(), "application/json");
            });
            app.MapPost("/closed", () =>
                Results.Text("""{"errors":[{"message":"Introspection is disabled"}]}""", "application/json"));
            await app.StartAsync();
            // With port 0 the real port is known only from the server's address feature; the
            // trailing slash is cut so paths can be appended.
            string address = app.Services.GetRequiredService<IServer>().Features.GetRequiredFeature<IServerAddressesFeature>().Addresses.First();
            server = new GraphQlServer(app, address.TrimEnd('/'));
            return server;
        }

        /// <summary>
        /// The server is stopped before it is disposed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        /// <summary>
        /// The introspection answer: five types in all, of which only Query and Book have fields,
        /// with no mutation, subscription or directives.
        /// </summary>
        private static JsonObject Schema() => new()
        {
            ["queryType"] = new JsonObject { ["name"] = "Query" },
            ["mutationType"] = null,
            ["subscriptionType"] = null,
            ["types"] = new JsonArray(
                Type("OBJECT", "Query",
                    Field("book", Named("OBJECT", "Book"), Argument("id", NonNull(Named("SCALAR", "ID")))),
                    Field("books", NonNull(List(NonNull(Named("OBJECT", "Book")))))),
                Type("OBJECT", "Book",
                    Field("id", NonNull(Named("SCALAR", "ID"))),
                    Field("title", NonNull(Named("SCALAR", "String")))),
                Type("SCALAR", "ID"),
                Type("SCALAR", "String"),
                Type("SCALAR", "Boolean")),
            ["directives"] = new JsonArray(),
        };

        /// <summary>
        /// A type reference by name; wrapper kinds such as NON_NULL and LIST have no name and point
        /// at what they wrap through ofType.
        /// </summary>
        private static JsonObject Named(string kind, string name) => new() { ["kind"] = kind, ["name"] = name, ["ofType"] = null };

        private static JsonObject NonNull(JsonObject of) => new() { ["kind"] = "NON_NULL", ["name"] = null, ["ofType"] = of };

        /// <summary>
        /// books is NonNull(List(NonNull(Book))), which reads as [Book!]! in schema terms.
        /// </summary>
        private static JsonObject List(JsonObject of) => new() { ["kind"] = "LIST", ["name"] = null, ["ofType"] = of };

        private static JsonObject Argument(string name, JsonObject type) =>
            new() { ["name"] = name, ["description"] = null, ["type"] = type, ["defaultValue"] = null };

        private static JsonObject Field(string name, JsonObject type, params JsonObject[] arguments) => new()
        {
            ["name"] = name,
            ["description"] = null,
            ["args"] = new JsonArray(arguments),
            ["type"] = type,
            ["isDeprecated"] = false,
            ["deprecationReason"] = null,
        };

        /// <summary>
        /// Fields and interfaces are given only for OBJECT types; scalars get null for both.
        /// </summary>
        private static JsonObject Type(string kind, string name, params JsonObject[] fields) => new()
        {
            ["kind"] = kind,
            ["name"] = name,
            ["description"] = null,
            ["fields"] = kind == "OBJECT" ? new JsonArray(fields) : null,
            ["inputFields"] = null,
            ["interfaces"] = kind == "OBJECT" ? new JsonArray() : null,
            ["enumValues"] = null,
            ["possibleTypes"] = null,
        };
    }
}
