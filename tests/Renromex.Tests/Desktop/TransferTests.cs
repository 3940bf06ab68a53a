using System.Text;
using Bunit;
using Jalronor.Sdk.Desktop.Maui.Components;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.Requests;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;

namespace Renromex.Tests.Desktop;

public sealed class TransferTests
{
    /// <summary>
    /// The file holds one folder with one request, and that request has a saved response named
    /// "ok". The layout is therefore expected to list examples as left out.
    /// </summary>
    [Fact]
    public async Task A_collection_file_picked_from_the_Welcome_screen_is_laid_out_with_what_is_left_out_and_imported()
    {
        await using var app = await DesktopApp.StartAsync();
        string file = await WriteAsync(app, "shop.postman_collection.json", """
            { "info": { "name": "Shop", "schema": "https://schema.getpostman.com/json/collection/v2.1.0/collection.json" },
              "item": [ { "name": "Orders", "item": [
                { "name": "List orders", "request": { "method": "GET", "url": "https://shop.test/orders" },
                  "response": [ { "name": "ok", "code": 200, "body": "[]" } ] } ] } ] }
            """);
        // The window shares the app's services through WindowOf, so what the window imports is
        // what the dispatcher lists afterwards.
        await using var screens = WindowOf(app);
        var window = screens.Render<DesktopWindowRoot>();

        // The steps follow a person's path: open Import, choose a file, type its path, submit.
        // WaitForElement lets each step wait until its element has rendered. Each action runs
        // through Screens.Retry.
        Screens.Retry(() => window.WaitForElement("button[aria-label=Import]").Click());
        Screens.Retry(() => window.WaitForElement("[data-key='import:file']").Click());
        Screens.Retry(() => window.WaitForElement("#file-picking-path").Input(file));
        Screens.Retry(() => window.Find("form.file-picking").Submit());

        // Reading the file and laying it out finish after the submit, so the check waits. The
        // count "1" is the single "List orders" request.
        window.WaitForAssertion(() => Assert.Equal("1", window.Find("[data-field=requests]").GetAttribute("data-value")));
        // The format is taken from the file's "v2.1.0" schema address.
        Assert.Equal(nameof(CollectionImportFormat.PostmanV21), window.Find("[data-field=format]").GetAttribute("data-value"));
        // The first left-out entry is expected to be examples, which come from the request's
        // "response" array.
        Assert.Equal(nameof(CollectionImportOmissionKind.Examples), window.Find("[data-state=left-out] li").GetAttribute("data-kind"));
        Screens.Retry(() => window.Find("button[data-action=import]").Click());

        // The listbox shows the new collection once the import has gone through. The dispatcher
        // then confirms that exactly one collection exists.
        window.WaitForAssertion(() => Assert.Contains("Shop", window.Find("[role=listbox]").TextContent));
        var shop = Assert.Single((await app.Dispatcher.ListCollectionsAsync(default)).Collections);
        // The single folder with one request flattens to one line prefixed by the folder's name.
        // The saved example does not show up here.
        Assert.Equal(["Orders/List orders GET https://shop.test/orders"], await TreeOfAsync(app, shop.Id));
    }

    [Fact]
    public async Task An_environment_file_picked_to_import_as_a_collection_is_refused_with_its_reason()
    {
        // The file is a Postman environment, with "_postman_variable_scope" set to "environment"
        // and no "item" array. That is a valid file of the wrong kind.
        await using var app = await DesktopApp.StartAsync();
        string file = await WriteAsync(app, "local.postman_environment.json", """
            { "name": "Local", "values": [ { "key": "base", "value": "http://127.0.0.1", "enabled": true } ], "_postman_variable_scope": "environment" }
            """);
        await using var screens = WindowOf(app);
        var window = screens.Render<DesktopWindowRoot>();

        Screens.Retry(() => window.WaitForElement("button[aria-label=Import]").Click());
        Screens.Retry(() => window.WaitForElement("[data-key='import:file']").Click());
        Screens.Retry(() => window.WaitForElement("#file-picking-path").Input(file));
        Screens.Retry(() => window.Find("form.file-picking").Submit());

        // The attributes carry the refusal and its detail as resource keys, not as displayed text.
        var refused = window.WaitForElement("[data-state=import-refused]");
        Assert.Equal(("Welcome_Import_NotACollection", "Welcome_Import_AnEnvironment"), (refused.GetAttribute("data-refusal"), refused.GetAttribute("data-detail")));
        // No dialog form may open, so there is nothing a person could go on to import.
        Assert.Empty(window.FindAll("form.dialog"));
    }

    /// <summary>
    /// Each case gives a file name, its text, the format expected to be detected, the single
    /// expected request line with its effective auth, and the single expected collection variable,
    /// or null for none. Insomnia's "{{ _.base }}" is expected as "{{base}}". The HAR request is
    /// expected under a folder named after its host. The Swagger document is expected to give a
    /// "{{baseUrl}}" variable and ApiKey auth from its security definition.
    /// </summary>
    [Theory]
    [InlineData("v20.postman_collection.json", """
        { "info": { "name": "Shop", "schema": "https://schema.getpostman.com/json/collection/v2.0.0/collection.json" },
          "variable": [ { "key": "base", "value": "https://shop.test" } ],
          "item": [ { "name": "Orders", "item": [ { "name": "List orders",
            "request": { "method": "GET", "url": "{{base}}/orders", "auth": { "type": "basic", "basic": { "username": "u", "password": "p" } } } } ] } ] }
        """, CollectionImportFormat.PostmanV20, "Orders/List orders GET {{base}}/orders Basic", "base")]
    [InlineData("v1.postman_collection.json", """
        { "id": "c1", "name": "Shop", "order": [], "folders": [ { "id": "f1", "name": "Orders", "order": [ "r1" ] } ],
          "requests": [ { "id": "r1", "name": "List orders", "method": "GET", "url": "https://shop.test/orders", "collectionId": "c1", "folder": "f1" } ] }
        """, CollectionImportFormat.PostmanV1, "Orders/List orders GET https://shop.test/orders None", null)]
    [InlineData("shop.insomnia.json", """
        { "_type": "export", "__export_format": 4, "resources": [
          { "_id": "wrk_1", "_type": "workspace", "parentId": null, "name": "Shop" },
          { "_id": "env_1", "_type": "environment", "parentId": "wrk_1", "name": "Base Environment", "data": { "base": "https://shop.test" } },
          { "_id": "fld_1", "_type": "request_group", "parentId": "wrk_1", "name": "Orders" },
          { "_id": "req_1", "_type": "request", "parentId": "fld_1", "name": "List orders", "method": "GET", "url": "{{ _.base }}/orders",
            "authentication": { "type": "bearer", "token": "abc" } } ] }
        """, CollectionImportFormat.InsomniaV4, "Orders/List orders GET {{base}}/orders Bearer", "base")]
    [InlineData("shop.insomnia.yaml", """
        type: collection.insomnia.rest/5.0
        name: Shop
        meta: { id: wrk_1 }
        collection:
          - name: Orders
            meta: { id: fld_1 }
            children:
              - name: List orders
                meta: { id: req_1 }
                method: GET
                url: "{{ _.base }}/orders"
                authentication: { type: bearer, token: abc }
        environments:
          name: Base Environment
          meta: { id: env_1 }
          data: { base: "https://shop.test" }
        """, CollectionImportFormat.InsomniaV5, "Orders/List orders GET {{base}}/orders Bearer", "base")]
    [InlineData("shop.har", """
        { "log": { "version": "1.2", "creator": { "name": "browser", "version": "1" }, "entries": [
          { "startedDateTime": "2024-01-01T00:00:00Z", "time": 1,
            "request": { "method": "GET", "url": "https://shop.test/orders", "httpVersion": "HTTP/1.1", "headers": [], "queryString": [], "cookies": [], "headersSize": -1, "bodySize": 0 },
            "response": { "status": 200, "statusText": "OK", "httpVersion": "HTTP/1.1", "headers": [], "cookies": [],
              "content": { "size": 2, "mimeType": "application/json", "text": "[]" }, "redirectURL": "", "headersSize": -1, "bodySize": 2 },
            "cache": {}, "timings": { "send": 0, "wait": 1, "receive": 0 } } ] } }
        """, CollectionImportFormat.Har, "shop.test/GET /orders GET https://shop.test/orders None", null)]
    [InlineData("shop.swagger.json", """
        { "swagger": "2.0", "info": { "title": "Shop", "version": "1" }, "host": "shop.test", "basePath": "/api", "schemes": [ "https" ],
          "securityDefinitions": { "key": { "type": "apiKey", "in": "header", "name": "X-Key" } }, "security": [ { "key": [] } ],
          "paths": { "/orders": { "get": { "tags": [ "Orders" ], "summary": "List orders", "responses": { "200": { "description": "ok" } } } } } }
        """, CollectionImportFormat.Swagger20, "Orders/List orders GET {{baseUrl}}/orders ApiKey", "baseUrl")]
    public async Task Each_format_is_read_into_its_folders_requests_auth_and_variables(
        string name, string text, CollectionImportFormat format, string request, string? variable)
    {
        await using var app = await DesktopApp.StartAsync();
        string file = await WriteAsync(app, name, text);

        // The file is read through the dispatcher only, with no window. That is enough to check
        // parsing.
        var reading = await app.Dispatcher.QueryAsync(new ReadCollectionFile(file));

        Assert.Equal(CollectionReadingOutcome.Read, reading.Outcome);
        Assert.Equal(format, reading.Collection!.Format);
        // Passing the collection's auth type makes Lines print it for a request that inherits.
        // Assert.Single also requires that each file yields exactly one request.
        Assert.Equal(request, Assert.Single(Lines(reading.Collection.Collection.Items, reading.Collection.Collection.Settings.Auth.Type)));
        // SingleOrDefault gives null when the collection has no variables, which matches the null
        // cases. It throws if there are two or more.
        Assert.Equal(variable, reading.Collection.Collection.Settings.Variables.Select(each => each.Name).SingleOrDefault());
    }

    [Fact]
    public async Task A_recorded_call_whose_authorization_header_becomes_its_auth_is_still_laid_out_as_carrying_credentials()
    {
        // The HAR entry carries no auth object, only an "Authorization: Bearer" header.
        await using var app = await DesktopApp.StartAsync();
        string file = await WriteAsync(app, "signed.har", """
            { "log": { "version": "1.2", "creator": { "name": "browser", "version": "1" }, "entries": [
              { "startedDateTime": "2024-01-01T00:00:00Z", "time": 1,
                "request": { "method": "GET", "url": "https://shop.test/orders", "httpVersion": "HTTP/1.1",
                  "headers": [ { "name": "Authorization", "value": "Bearer t-123" } ], "queryString": [], "cookies": [], "headersSize": -1, "bodySize": 0 },
                "response": { "status": 200, "statusText": "OK", "httpVersion": "HTTP/1.1", "headers": [], "cookies": [],
                  "content": { "size": 2, "mimeType": "application/json", "text": "[]" }, "redirectURL": "", "headersSize": -1, "bodySize": 2 },
                "cache": {}, "timings": { "send": 0, "wait": 1, "receive": 0 } } ] } }
            """);

        var reading = await app.Dispatcher.QueryAsync(new ReadCollectionFile(file));
        // The layout query is built from the read collection. It is the step the import screen
        // would show, checked here without a window.
        var layout = await app.Dispatcher.QueryAsync(new SylaZa.Ui.Components.Transfer.LayOutCollectionImport(reading.Collection!));

        // The header has become the request's Bearer auth. The layout must still report
        // credentials even though no header remains to point at them.
        Assert.Equal(AuthType.Bearer, Assert.Single(reading.Collection!.Calls).Request.Auth.Type);
        Assert.True(layout.CarriesCredentials);
    }

    [Fact]
    public async Task An_OpenAPI_document_reads_the_schemas_and_paths_it_references_beside_it_and_names_the_file_it_cannot_find()
    {
        await using var app = await DesktopApp.StartAsync();
        // Two referenced documents are written beside the specification. "gone.yaml" is referenced
        // but never written, so it has to be reported as not found.
        await WriteAsync(app, "schemas.yaml", """
            Order:
              type: object
              properties: { id: { type: integer } }
            """);
        await WriteAsync(app, "customers.yaml", """
            get:
              tags: [ Customers ]
              summary: List customers
              responses: { "200": { description: ok } }
            """);
        string file = await WriteAsync(app, "shop.openapi.yaml", """
            openapi: 3.0.3
            info: { title: Shop, version: "1" }
            servers: [ { url: "https://shop.test" } ]
            paths:
              /orders:
                post:
                  tags: [ Orders ]
                  summary: Add order
                  requestBody: { content: { application/json: { schema: { $ref: "./schemas.yaml#/Order" } } } }
                  responses: { "201": { description: ok } }
              /customers:
                $ref: "./customers.yaml"
              /items:
                post:
                  tags: [ Items ]
                  summary: Add item
                  requestBody: { content: { application/json: { schema: { $ref: "./gone.yaml#/Item" } } } }
                  responses: { "201": { description: ok } }
            """);

        // Reading the one specification file is expected to pull in the files it references,
        // relative to its own folder.
        var read = (await app.Dispatcher.QueryAsync(new ReadCollectionFile(file))).Collection!;

        // The fetched addresses are sorted before comparing, so the check does not depend on the
        // order of fetching.
        Assert.Equal(["customers.yaml", "schemas.yaml"], read.FetchedDocuments.Select(document => document.Address).Order());
        // No operation is skipped, not even the /items operation whose schema points into the
        // missing file.
        Assert.Empty(read.SkippedOperations);
        // The /customers path item comes wholly from customers.yaml. Its tag and summary give the
        // folder and request names.
        Assert.Contains("Customers/List customers GET {{baseUrl}}/customers", Lines(read.Collection.Items));
        var gone = Assert.Single(read.RefusedDocuments);
        Assert.Equal(("gone.yaml", ReferencedDocumentRefusalReason.NotFound), (gone.Address, gone.Reason));
        // The Order schema from schemas.yaml is expected inside the request's body schema, shown
        // by its "integer" id type.
        var add = Requests(read.Collection.Items).Single(each => each.Name == "Add order");
        Assert.Contains("integer", add.BodySchema);
    }

    [Fact]
    public async Task A_collection_is_fetched_from_an_address_as_the_source_it_came_from()
    {
        await using var app = await DesktopApp.StartAsync();
        await using var files = await FileServer.StartAsync();

        // AuthDraft.None fetches without credentials. The address is the server's root plus a path
        // the server maps.
        var reading = await app.Dispatcher.QueryAsync(new FetchImportSource(files.Address + "/shop.json", AuthDraft.None));

        Assert.Null(reading.Refusal);
        // The collection's Source keeps the exact address it was fetched from.
        Assert.Equal(files.Address + "/shop.json", reading.Collection!.Source);
        Assert.Equal(["Orders/List orders GET https://shop.test/orders"], Lines(reading.Collection.Collection.Items));
    }

    /// <summary>
    /// Each case gives an address, the expected refusal reason, and the status code expected only
    /// for the Status case. "/gone.json" is not mapped by FileServer, so routing answers 404.
    /// "/big.json" is one megabyte over the limit. "/notes.txt" is plain text. "/local.json" is an
    /// environment.
    /// </summary>
    [Theory]
    [InlineData("not an address", ImportSourceRefusalReason.AddressRefused, null)]
    [InlineData("/gone.json", ImportSourceRefusalReason.Status, 404)]
    [InlineData("/big.json", ImportSourceRefusalReason.TooLarge, null)]
    [InlineData("/notes.txt", ImportSourceRefusalReason.NotACollection, null)]
    [InlineData("/local.json", ImportSourceRefusalReason.AnEnvironment, null)]
    public async Task An_address_is_refused_when_it_is_none_answers_an_error_is_too_large_or_holds_no_collection_or_an_environment(
        string address, ImportSourceRefusalReason reason, int? status)
    {
        await using var app = await DesktopApp.StartAsync();
        await using var files = await FileServer.StartAsync();

        // Addresses that start with '/' are put after the local server's address. "not an address"
        // is passed as it stands.
        var reading = await app.Dispatcher.QueryAsync(new FetchImportSource(
            address.StartsWith('/') ? files.Address + address : address, AuthDraft.None));

        // A refusal never comes with a collection. StatusCode is null unless the refusal is for a
        // status.
        Assert.Null(reading.Collection);
        Assert.Equal((reason, status), (reading.Refusal!.Reason, reading.Refusal.StatusCode));
    }

    [Fact]
    public async Task A_collection_exported_from_the_Welcome_screen_imports_back_to_the_same_tree()
    {
        await using var app = await DesktopApp.StartAsync();
        // ShopAsync saves a folder with a request that carries a bearer token. The export should
        // reproduce that tree.
        Guid shop = await ShopAsync(app);
        string saved = Path.Combine(app.Folder, "shop-export.json");
        await using var screens = WindowOf(app);
        var window = screens.Render<DesktopWindowRoot>();

        // The export path runs More, Export, the export action, then the save dialog with a typed
        // path. Each element appears only after the step before it.
        Screens.Retry(() => window.WaitForElement("button[aria-label=More]").Click());
        Screens.Retry(() => window.WaitForElement("[data-key=export]").Click());
        Screens.Retry(() => window.WaitForElement("button[data-action=export]").Click());
        Screens.Retry(() => window.WaitForElement("#file-saving-path").Input(saved));
        Screens.Retry(() => window.Find("form.file-saving").Submit());
        // Waiting until no form remains means the export dialog and the save dialog have both
        // closed.
        window.WaitForAssertion(() => Assert.Empty(window.FindAll("form")));

        var read = (await app.Dispatcher.QueryAsync(new ReadCollectionFile(saved))).Collection!;
        // The exported file is imported as a second collection under a new name. Comparing the two
        // trees shows the round trip loses no folder, request, method or url.
        Guid copy = (await app.Dispatcher.SendAsync(new ImportCollection(read, "Shop again"))).CreatedId!.Value;
        Assert.Equal(await TreeOfAsync(app, shop), await TreeOfAsync(app, copy));
    }

    [Theory]
    [InlineData(false, "")]
    [InlineData(true, "s3cret")]
    public async Task An_exported_collection_carries_its_secret_values_only_when_asked(bool withSecrets, string token)
    {
        await using var app = await DesktopApp.StartAsync();
        Guid shop = await ShopAsync(app);
        string file = Path.Combine(app.Folder, "shop.json");
        // The stream is disposed at the end of this block. That closes the file before
        // ReadCollectionFile opens it again.
        await using (var stream = File.Create(file))
        {
            Assert.Null((await app.Dispatcher.QueryAsync(new ExportCollection(shop, stream) { WithSecretValues = withSecrets })).Refusal);
        }

        var read = (await app.Dispatcher.QueryAsync(new ReadCollectionFile(file))).Collection!;

        Assert.Equal(token, Assert.Single(Requests(read.Collection.Items)).Auth.Token);
    }

    [Fact]
    public async Task An_exported_environment_imports_back_with_its_variables()
    {
        await using var app = await DesktopApp.StartAsync();
        // Only the draft is built. The environment is exported straight from it, without saving it
        // first.
        var local = new EnvironmentDraft
        {
            Id = Guid.NewGuid(),
            Name = "Local",
            Variables = [new VariableDraft { Name = "base", Value = "http://127.0.0.1" }],
        };
        // The export supplies both a file name and the bytes. The file is written under that name
        // so the import sees what a saved export would hold.
        var export = await app.Dispatcher.QueryAsync(new ExportEnvironment(local));
        string file = Path.Combine(app.Folder, export.FileName);
        await File.WriteAllBytesAsync(file, export.Content.ToArray());

        var import = await app.Dispatcher.QueryAsync(new ImportEnvironment(file));

        Assert.Equal(EnvironmentImportOutcome.Imported, import.Outcome);
        Assert.Equal("Local", import.Name);
        Assert.Equal(("base", "http://127.0.0.1"), import.Variables.Select(each => (each.Name, each.Value)).Single());
    }

    [Fact]
    public async Task A_changed_specification_shows_its_added_changed_and_removed_operations_and_applying_them_changes_the_tree()
    {
        await using var app = await DesktopApp.StartAsync();
        // The first specification has /orders and /items. It is imported as the collection that
        // the rewritten file is later compared against.
        string file = await WriteAsync(app, "shop.openapi.yaml", Specification(
            ("/orders", "listOrders", "Orders", "List orders", ""),
            ("/items", "listItems", "Items", "List items", "")));
        var read = (await app.Dispatcher.QueryAsync(new ReadCollectionFile(file))).Collection!;
        Guid shop = (await app.Dispatcher.SendAsync(new ImportCollection(read, "Shop"))).CreatedId!.Value;
        // The same path is overwritten. /orders gains a "size" query parameter, /items is dropped
        // and /customers is new, which gives one added, one changed and one removed operation.
        await File.WriteAllTextAsync(file, Specification(
            ("/orders", "listOrders", "Orders", "List orders", "parameters: [ { name: size, in: query, schema: { type: integer } } ]"),
            ("/customers", "listCustomers", "Customers", "List customers", "")));
        await using var screens = WindowOf(app);
        var window = screens.Render<DesktopWindowRoot>();

        Screens.Retry(() => window.WaitForElement("button[aria-label=More]").Click());
        Screens.Retry(() => window.WaitForElement("[data-key=specification]").Click());
        window.WaitForElement("[data-state=changes]");
        // Level-one tree items are the change groups. Their labels carry counts, trimmed of
        // surrounding whitespace.
        string[] groups = [.. window.FindAll("[role=treeitem][aria-level='1'] .tree-label").Select(label => label.TextContent.Trim())];
        Assert.Equal(["Added (1)", "Changed (1)", "Removed (1)"], groups);
        // The first detail entry names the kind of change in /orders: an added query parameter.
        Assert.Equal(SpecificationChangeKind.QueryAdded.ToString(), window.Find("[data-state=details] li").GetAttribute("data-kind"));
        // The third level-one item, index 2, is the Removed group. Its checkbox is set to true
        // before applying.
        window.FindAll("[role=treeitem][aria-level='1']")[2].QuerySelector("input[type=checkbox]")!.Change(true);
        Screens.Retry(() => window.Find("button[data-action=apply]").Click());

        window.WaitForAssertion(() => Assert.Empty(window.FindAll("form.dialog")));
        // After applying, Items is expected as an empty folder with its request gone, Orders keeps
        // its request, and Customers is added with its request.
        Assert.Equal(
            ["Orders/List orders GET {{baseUrl}}/orders", "Items", "Customers/List customers GET {{baseUrl}}/customers"],
            await TreeOfAsync(app, shop));
        // The whole tree is needed to reach the request inside Orders. Its id is then used to load
        // the request and check the new parameter.
        var tree = await app.Dispatcher.QueryAsync(new GetCollectionTree(shop) { Whole = true });
        Guid list = tree.Items.Single(item => item.Name == "Orders").Children.Single().Id;
        Assert.Equal("size", Assert.Single((await app.Dispatcher.QueryAsync(new GetRequest(shop, list))).Request!.Parameters).Name);
    }

    /// <summary>A window of the app, as a person sees it: the app's page, with the machine's file dialogs over it.</summary>
    private static BunitContext WindowOf(DesktopApp app)
    {
        // The context is bUnit's own, and each test disposes it through await using.
        var screens = new BunitContext();
        // The kit's app frame finds the saving through its service provider, which is bUnit's own and does not fall back.
        screens.Services.AddSingleton(app.Services.GetRequiredService<DesktopFileSaving>());
        // In loose mode, JavaScript calls that no test has set up return default values instead of
        // failing the render.
        screens.JSInterop.Mode = JSRuntimeMode.Loose;
        // The renderer reports itself as interactive, so components render as they would in a
        // running app.
        screens.Renderer.SetRendererInfo(new Microsoft.AspNetCore.Components.RendererInfo("Server", true));
        // Anything not registered in bUnit's services is looked up in the app's services, so the
        // window works with the same data as the dispatcher.
        screens.Services.AddFallbackServiceProvider(app.Services);
        return screens;
    }

    private static async Task<string> WriteAsync(DesktopApp app, string name, string text)
    {
        // The file goes into the app's folder and replaces any file of the same name. The full
        // path is returned for the reading and picking steps.
        string file = Path.Combine(app.Folder, name);
        await File.WriteAllTextAsync(file, text);
        return file;
    }

    /// <summary>A saved collection: a folder with a request carrying a secret bearer token.</summary>
    private static async Task<Guid> ShopAsync(DesktopApp app)
    {
        // The Orders folder's id is kept nullable and passed as is as the request's parent. The
        // request is created first, then given its method, url and auth by SaveRequest.
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        Guid? orders = (await app.Dispatcher.SendAsync(new CreateFolder(shop, null, "Orders"))).CreatedId;
        Guid list = (await app.Dispatcher.SendAsync(new CreateRequest(shop, orders, "List orders"))).CreatedId!.Value;
        await app.Dispatcher.SendAsync(new SaveRequest(shop, list, new RequestDraft
        {
            Method = RequestMethod.Get,
            Url = "https://shop.test/orders",
            Auth = new AuthDraft { Type = AuthType.Bearer, Token = "s3cret" },
        }));
        return shop;
    }

    private static string Specification(params (string Path, string Id, string Tag, string Summary, string More)[] operations)
    {
        // The raw literal ends with an empty line, so the text ends with a newline after "paths:"
        // and the first path starts on its own line.
        var text = new StringBuilder("""
            openapi: 3.0.3
            info: { title: Shop, version: "1" }
            servers: [ { url: "https://shop.test" } ]
            paths:

            """);
        // Each tuple becomes one GET operation. Paths sit two spaces in, "get" four, and its
        // fields six, so they nest under "paths:". For example, ("/orders", "listOrders",
        // "Orders", "List orders", "") gives "  /orders:", "    get:", then the operationId, tags
        // and summary lines.
        foreach (var (path, id, tag, summary, more) in operations)
        {
            text.Append($"  {path}:\n    get:\n      operationId: {id}\n      tags: [ {tag} ]\n      summary: {summary}\n");
            // Extra YAML, such as a parameters line, is added at field indentation only when it is
            // given.
            if (more.Length > 0)
            {
                text.Append($"      {more}\n");
            }
            text.Append("      responses: { \"200\": { description: ok } }\n");
        }
        return text.ToString();
    }

    /// <summary>The saved tree, one line per folder or request: "folder/request METHOD url".</summary>
    private static async Task<List<string>> TreeOfAsync(DesktopApp app, Guid collection)
    {
        // Whole is set so that folders come with their children.
        var tree = await app.Dispatcher.QueryAsync(new GetCollectionTree(collection) { Whole = true });
        var lines = new List<string>();
        foreach (var item in tree.Items)
        {
            // A request at the top, or a folder with no children, gets a line of its own. A folder
            // with children gets only one line per child, so a folder emptied by a change shows up
            // by its bare name, as "Items" does. Only one level below the top is walked, and every
            // child is printed as a request.
            if (item.Kind == TreeItemKind.Request || item.Children.Count == 0)
            {
                lines.Add(item.Kind == TreeItemKind.Request ? $"{item.Name} {item.Method.Name} {item.Url}" : item.Name);
            }
            lines.AddRange(item.Children.Select(child => $"{item.Name}/{child.Name} {child.Method.Name} {child.Url}"));
        }
        return lines;
    }

    /// <summary>A read file's requests, one line each: "folder/request METHOD url", then the auth it is sent with when
    /// the collection's is given (the collection's, where the request inherits it).</summary>
    private static IEnumerable<string> Lines(IReadOnlyList<CollectionFileItem> items, AuthType? collection = null, string folder = "") =>
        items.SelectMany(item => item switch
        {
            CollectionFileFolder inner => Lines(inner.Items, collection, folder + inner.Name + "/"),
            CollectionFileRequest { Request: var request } =>
                [$"{folder}{request.Name} {request.Method.Name} {request.Url}"
                    + (collection is { } inherited ? $" {(request.Auth.Type == AuthType.Inherit ? inherited : request.Auth.Type)}" : "")],
            _ => [],
        });

    /// <summary>
    /// Flattens folders recursively into their saved requests, in order. Item kinds other than
    /// folder and request are skipped.
    /// </summary>
    private static IEnumerable<SavedRequest> Requests(IReadOnlyList<CollectionFileItem> items) =>
        items.SelectMany(item => item switch
        {
            CollectionFileFolder inner => Requests(inner.Items),
            CollectionFileRequest { Request: var request } => [request],
            _ => [],
        });

    /// <summary>A small server on 127.0.0.1 that serves a collection, a page of notes, a document larger than the
    /// import takes, and nothing else.</summary>
    private sealed class FileServer : IAsyncDisposable
    {
        /// <summary>
        /// The running web application, kept so that DisposeAsync can stop it.
        /// </summary>
        private readonly WebApplication _app;

        private FileServer(WebApplication app, string address)
        {
            _app = app;
            Address = address;
        }

        /// <summary>
        /// The server's root address without a trailing slash, so paths such as "/shop.json" can be
        /// appended.
        /// </summary>
        public string Address { get; }

        public static async Task<FileServer> StartAsync()
        {
            // The slim builder with providers cleared keeps startup small and keeps the server's
            // logs out of test output.
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // Port 0 lets the system choose a free port, so tests can run side by side without
            // clashing.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var app = builder.Build();
            // The served collection matches the one expected by the fetch test: one folder with
            // one GET request.
            app.MapGet("/shop.json", () => Results.Text("""
                { "info": { "name": "Shop", "schema": "https://schema.getpostman.com/json/collection/v2.1.0/collection.json" },
                  "item": [ { "name": "Orders", "item": [ { "name": "List orders", "request": { "method": "GET", "url": "https://shop.test/orders" } } ] } ] }
                """, "application/json"));
            app.MapGet("/notes.txt", () => Results.Text("just some notes", "text/plain"));
            app.MapGet("/local.json", () => Results.Text("""{ "name": "Local", "values": [ { "key": "base", "value": "http://127.0.0.1", "enabled": true } ], "_postman_variable_scope": "environment" }""", "application/json"));
            // The body is FetchImportSource.MaximumMegabytes plus one, in mebibytes of zeros. If
            // the limit were 10, the body would be 11 × 1024 × 1024 bytes, over the limit by one
            // mebibyte.
            app.MapGet("/big.json", () => Results.Bytes(new byte[(FetchImportSource.MaximumMegabytes + 1) * 1024 * 1024], "application/json"));
            await app.StartAsync();
            // The chosen port is known only after start, so the address is read from the server's
            // address feature.
            string address = app.Services.GetRequiredService<IServer>().Features.GetRequiredFeature<IServerAddressesFeature>().Addresses.First();
            return new FileServer(app, address.TrimEnd('/'));
        }

        public async ValueTask DisposeAsync()
        {
            // The server is stopped before being disposed.
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
