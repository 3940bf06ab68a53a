/*
 * Sends requests through the app's dispatcher to a local echo server and reads back what the
 * server received. The tests read the echo's JSON for the method, path, query, headers under
 * lower-case names, and body, and the server's Heard list shows which sends reached it. Requests
 * are first saved into a collection, so that their folder and collection settings can take part in
 * the send.
 */
using System.Text.Json;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Requests;

namespace Renromex.Tests.Application;

public sealed class SendRequestTests
{
    [Fact]
    public async Task Sends_a_saved_request_with_its_headers_query_and_body_and_answers_with_the_response()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid collection = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        Guid request = (await app.Dispatcher.SendAsync(new CreateRequest(collection, null, "Add order"))).CreatedId!.Value;
        var draft = new RequestDraft
        {
            Method = RequestMethod.Post,
            Url = $"{server.Address}/echo/orders?size=2",
            Parameters = [new RequestRow { Name = "size", Value = "2", Enabled = true }],
            Headers = [new RequestRow { Name = "X-Trace", Value = "t-1", Enabled = true }],
            Body = new BodyDraft { Type = BodyType.Json, Json = """{"item":"tea"}""" },
        };
        // Saving first lets the send name a collection and a request.
        Assert.True((await app.Dispatcher.SendAsync(new SaveRequest(collection, request, draft))).Changed);

        var answer = await app.Dispatcher.SendAsync(new SendRequest(draft) { CollectionId = collection, RequestId = request });

        var response = Assert.IsType<SylaZa.Contracts.Sending.ReceivedAnswer>(answer.Response);
        Assert.Equal(200, response.StatusCode);
        // The header name is matched ignoring case, and the value only by its start, so that a
        // charset after the media type still passes.
        Assert.Contains(response.Headers, header => header.Name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && header.Value.StartsWith("application/json"));
        using var echo = JsonDocument.Parse(response.BodyText!);
        Assert.Equal("POST", echo.RootElement.GetProperty("method").GetString());
        Assert.Equal("/echo/orders", echo.RootElement.GetProperty("path").GetString());
        Assert.Equal("2", echo.RootElement.GetProperty("query").GetProperty("size").GetString());
        Assert.Equal("t-1", echo.RootElement.GetProperty("headers").GetProperty("x-trace").GetString());
        Assert.StartsWith("application/json", echo.RootElement.GetProperty("headers").GetProperty("content-type").GetString());
        Assert.Equal("""{"item":"tea"}""", echo.RootElement.GetProperty("body").GetString());
    }

    [Fact]
    public async Task A_saved_request_takes_variables_headers_and_auth_from_its_folder_and_collection_and_an_unknown_variable_stops_the_send()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        Guid shop = (await app.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
        Guid orders = (await app.Dispatcher.SendAsync(new CreateFolder(shop, null, "Orders"))).CreatedId!.Value;
        Guid request = (await app.Dispatcher.SendAsync(new CreateRequest(shop, orders, "Secured"))).CreatedId!.Value;
        // The collection, with a null folder, gives the host variable, an X-Team header and a
        // bearer token. Orders overrides X-Team and inherits auth, and the request inherits auth
        // as well.
        await app.Dispatcher.SendAsync(new EditScopeSettings(shop, null, new ScopeSettingsDraft
        {
            Variables = [new SylaZa.Contracts.Environments.VariableDraft { Name = "host", Value = server.Address }],
            Headers = [new RequestRow { Name = "X-Team", Value = "shop", Enabled = true }],
            Auth = new AuthDraft { Type = AuthType.Bearer, Token = "t-123" },
        }));
        await app.Dispatcher.SendAsync(new EditScopeSettings(shop, orders, new ScopeSettingsDraft
        {
            Headers = [new RequestRow { Name = "X-Team", Value = "orders", Enabled = true }],
            Auth = AuthDraft.Inherit,
        }));
        var draft = new RequestDraft { Method = RequestMethod.Get, Url = "{{host}}/echo/secured", Auth = AuthDraft.Inherit };
        await app.Dispatcher.SendAsync(new SaveRequest(shop, request, draft));

        var answer = await app.Dispatcher.SendAsync(new SendRequest(draft) { CollectionId = shop, RequestId = request });
        // No level defines "nowhere", so this send is stopped and gives back the unknown names
        // instead of a response.
        var unknown = await app.Dispatcher.SendAsync(new SendRequest(draft with { Url = "{{nowhere}}/secured" }) { CollectionId = shop, RequestId = request });

        using var echo = JsonDocument.Parse(answer.Response!.BodyText!);
        var headers = echo.RootElement.GetProperty("headers");
        // Authorization comes from the collection through two inherits as "Bearer t-123". X-Team
        // takes the nearer folder's "orders" over the collection's "shop".
        Assert.Equal(("Bearer t-123", "orders"), (headers.GetProperty("authorization").GetString(), headers.GetProperty("x-team").GetString()));
        Assert.Equal(["nowhere"], unknown.Variables!.Names);
        // Only the first send reached the server, so the unknown variable kept the second one from
        // going out.
        Assert.Equal(["GET /echo/secured"], server.Heard);
    }

    [Fact]
    public async Task Signs_a_request_with_AWS_Signature_version_4_from_an_access_key_and_refuses_one_without_a_service()
    {
        await using var server = await LocalServer.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        var draft = new RequestDraft
        {
            Method = RequestMethod.Get,
            Url = $"{server.Address}/echo/items",
            Auth = new AuthDraft
            {
                Type = AuthType.AwsSignature,
                AwsSource = Jalronor.Sdk.Desktop.Credentials.AwsCredentialSource.AccessKey,
                AwsAccessKeyId = "AKIDEXAMPLE0000000",
                AwsSecretKey = "wJalrXUtnFEMI/K7MDENG+bPxRfiCYEXAMPLEKEY",
                AwsRegion = "eu-west-1",
                AwsService = "execute-api",
            },
        };

        var answer = await app.Dispatcher.SendAsync(new SendRequest(draft));

        using var echo = JsonDocument.Parse(answer.Response!.BodyText!);
        var headers = echo.RootElement.GetProperty("headers");
        // The credential scope reads key id, an eight-digit date, region, service and
        // aws4_request. The date header must be among the signed headers, and the signature must
        // be 64 hex digits, the length of a SHA-256 HMAC.
        Assert.Matches(@"^AWS4-HMAC-SHA256 Credential=AKIDEXAMPLE0000000/\d{8}/eu-west-1/execute-api/aws4_request, SignedHeaders=.*x-amz-date.*, Signature=[0-9a-f]{64}$",
            headers.GetProperty("authorization").GetString());
        Assert.True(headers.TryGetProperty("x-amz-date", out _));
        // An empty service is refused before anything is sent, which is why Heard holds only the
        // signed request.
        var unsigned = await app.Dispatcher.SendAsync(new SendRequest(draft with { Auth = draft.Auth with { AwsService = "" } }));
        Assert.Equal(SylaZa.Contracts.Sending.AwsRefusalReason.ServiceRequired, unsigned.AwsRefused!.Reason);
        Assert.Single(server.Heard);
    }
}
