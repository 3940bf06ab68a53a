/*
 * Writes collection files into the app's folder and reads them through the ReadCollectionFile
 * query. The theory feeds a Postman collection and an OpenAPI document that describe the same
 * Shop. Each case is expected to come back as a single Orders folder holding List orders, with a
 * baseUrl variable. Only the request URL differs between the two cases, passed as url. The fact
 * covers a path that was never written and a plain text file.
 */
using Renromex.Tests.Support;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Transfer;

namespace Renromex.Tests.Infrastructure;

public sealed class ReadCollectionFileTests
{
    /// <summary>
    /// In the OpenAPI case the server becomes the baseUrl variable, the tag becomes the folder and
    /// the summary the request name, so the shared assertions also hold for it.
    /// </summary>
    [Theory]
    [InlineData("{{baseUrl}}/orders?size=2", "shop.postman_collection.json", """
        {
          "info": { "name": "Shop", "schema": "https://schema.getpostman.com/json/collection/v2.1.0/collection.json" },
          "variable": [ { "key": "baseUrl", "value": "https://shop.test" } ],
          "item": [
            { "name": "Orders", "item": [
              { "name": "List orders", "request": { "method": "GET", "url": { "raw": "{{baseUrl}}/orders?size=2",
                  "host": [ "{{baseUrl}}" ], "path": [ "orders" ], "query": [ { "key": "size", "value": "2" } ] },
                "header": [ { "key": "Accept", "value": "application/json" } ] } }
            ] }
          ]
        }
        """)]
    [InlineData("{{baseUrl}}/orders", "shop.openapi.yaml", """
        openapi: 3.0.3
        info: { title: Shop, version: "1" }
        servers: [ { url: "https://shop.test" } ]
        paths:
          /orders:
            get:
              tags: [ Orders ]
              summary: List orders
              parameters: [ { name: size, in: query, schema: { type: integer }, example: 2 } ]
              responses: { "200": { description: ok } }
        """)]
    public async Task Reads_a_Postman_collection_and_an_OpenAPI_document_into_requests(string url, string name, string text)
    {
        await using var app = await DesktopApp.StartAsync();
        string file = Path.Combine(app.Folder, name);
        await File.WriteAllTextAsync(file, text);

        var reading = await app.Dispatcher.QueryAsync(new ReadCollectionFile(file));

        Assert.Equal(CollectionReadingOutcome.Read, reading.Outcome);
        Assert.Equal("Shop", reading.Collection!.Collection.Name);
        // Exactly one collection variable is expected in both formats, named baseUrl and holding
        // the shop address.
        var baseUrl = Assert.Single(reading.Collection.Collection.Settings.Variables);
        Assert.Equal(("baseUrl", "https://shop.test"), (baseUrl.Name, baseUrl.Value));
        // The top level holds a single folder item, and that folder's single child is a request.
        var orders = Assert.IsType<CollectionFileFolder>(Assert.Single(reading.Collection.Collection.Items));
        var list = Assert.IsType<CollectionFileRequest>(Assert.Single(orders.Items)).Request;
        Assert.Equal(("List orders", "GET", url), (list.Name, list.Method.Name, list.Url));
        Assert.Equal("size", Assert.Single(list.Parameters).Name);
    }

    [Fact]
    public async Task Answers_a_file_that_cannot_be_read_as_unreadable_and_one_of_no_known_format_as_not_a_collection()
    {
        await using var app = await DesktopApp.StartAsync();
        string other = Path.Combine(app.Folder, "notes.txt");
        await File.WriteAllTextAsync(other, "not a collection");

        // A path that was never written reads as Unreadable. Text in no known format reads as
        // NotACollection.
        Assert.Equal(CollectionReadingOutcome.Unreadable, (await app.Dispatcher.QueryAsync(new ReadCollectionFile(Path.Combine(app.Folder, "gone.json")))).Outcome);
        Assert.Equal(CollectionReadingOutcome.NotACollection, (await app.Dispatcher.QueryAsync(new ReadCollectionFile(other))).Outcome);
    }
}
