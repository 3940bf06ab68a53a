/*
 * Drives the settings dialog of the desktop window in bUnit, then checks what the dispatcher keeps
 * and how the next send behaves. The network tests type proxy, redirect, body-size and
 * certificate-check values, apply them, and read them back from the settings section, the inputs
 * and the settings file. Invalid values leave the defaults in place. The send tests run against
 * in-process Kestrel servers: a TestServer over HTTP or HTTPS and a TestProxy that asks for Basic
 * credentials, using an authority, server certificate and client keystore that TestCertificates
 * generates for each test. A layout test restarts on the same folder to check that tool window
 * arrangements are kept for each collection.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AngleSharp.Dom;
using Bunit;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Maui.Components;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renromex.Tests.Support;
using SylaZa.Application.Collections;
using SylaZa.Application.CommandLine;
using SylaZa.Application.Layout;
using SylaZa.Application.Sending;
using SylaZa.Application.Settings;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Settings;
using SylaZa.Ui.Screens.Collection;

namespace Renromex.Tests.Desktop;

public sealed class SettingsTests
{
    [Fact]
    public async Task The_General_page_shows_the_command_line_as_this_machine_has_it()
    {
        await using var app = await DesktopApp.StartAsync();
        // The state is read from the same query the page uses, so the test holds either when this
        // machine has a command path or when it does not.
        CommandLineState state = await app.Dispatcher.QueryAsync(new GetCommandLine());
        await using var screens = ScreensOf(app);
        var window = screens.Render<DesktopWindowRoot>();

        OpenTheSettings(window, "general");

        window.WaitForAssertion(() =>
        {
            if (state.CommandPath is { } path)
            {
                Assert.Equal(path, window.Find("[data-field=command-path]").TextContent);
            }
            else
            {
                Assert.Contains("not available", window.Find("section[data-page=general]").TextContent);
            }
        });
    }

    [Fact]
    public async Task The_Network_page_keeps_what_is_typed_and_shows_it_again()
    {
        await using var app = await DesktopApp.StartAsync();
        await using var screens = ScreensOf(app);
        var window = screens.Render<DesktopWindowRoot>();

        OpenTheSettings(window, "network");
        // Each action goes through Screens.Retry because the dialog redraws itself while fields
        // change.
        Screens.Retry(() => window.Find("input[data-field=validate-certificates]").Change(false));
        Screens.Retry(() => window.Find("input[data-field=proxy-mode][value=manual]").Change(true));
        // WaitForElement, because the address field is drawn only once manual mode is chosen.
        Screens.Retry(() => window.WaitForElement("input[data-field=proxy-address]").Input("http://127.0.0.1:3128"));
        Screens.Retry(() => window.Find("input[data-field=proxy-user]").Input("alice"));
        Screens.Retry(() => window.Find("input[data-field=proxy-password]").Input("s3cret"));
        Screens.Retry(() => window.Find("input[data-field=proxy-bypass]").Input("localhost, *.internal"));
        Screens.Retry(() => window.Find("input[data-field=follow-redirects]").Change(false));
        Screens.Retry(() => window.Find("input[data-field=maximum-redirects]").Input("3"));
        Screens.Retry(() => window.Find("input[data-field=stored-megabytes]").Input("20"));
        ApplyTheSettings(window);

        NetworkSettings kept = await app.Dispatcher.QueryAsync(new GetDesktopSettingsSection<NetworkSettings>());
        // The expected ProxySettings has no password. The password is kept apart, which the next
        // two checks confirm: it is held, yet it is absent from settings.json.
        Assert.Equal(new ProxySettings { Mode = ProxyMode.Manual, Address = "http://127.0.0.1:3128", User = "alice", Bypass = "localhost, *.internal" }, kept.Proxy);
        Assert.False(kept.ValidateCertificates);
        Assert.False(kept.FollowRedirects);
        Assert.Equal(3, kept.MaximumRedirects);
        // The page takes megabytes and the settings keep bytes: 20 × 1024 × 1024 = 20,971,520.
        Assert.Equal(20L * 1024 * 1024, kept.MaximumStoredBodyBytes);
        Assert.True(await app.Dispatcher.QueryAsync(new IsProxyPasswordKept()));
        Assert.DoesNotContain("s3cret", await File.ReadAllTextAsync(Path.Combine(app.Folder, "settings.json")));

        OpenTheSettings(window, "network");
        window.WaitForAssertion(() =>
        {
            Assert.Equal("http://127.0.0.1:3128", window.Find("input[data-field=proxy-address]").GetAttribute("value"));
            Assert.Equal("alice", window.Find("input[data-field=proxy-user]").GetAttribute("value"));
            // The reopened password field shows a hint key that a password is kept, not the
            // password itself.
            Assert.Equal("SettingsPages_Network_Password_Kept", window.Find("input[data-field=proxy-password]").GetAttribute("data-hint"));
            Assert.Equal("3", window.Find("input[data-field=maximum-redirects]").GetAttribute("value"));
            Assert.Equal("20", window.Find("input[data-field=stored-megabytes]").GetAttribute("value"));
        });
    }

    [Fact]
    public async Task The_Network_page_refuses_values_it_cannot_keep_and_saves_nothing()
    {
        await using var app = await DesktopApp.StartAsync();
        await using var screens = ScreensOf(app);
        var window = screens.Render<DesktopWindowRoot>();

        OpenTheSettings(window, "network");
        Screens.Retry(() => window.Find("input[data-field=proxy-mode][value=manual]").Change(true));
        Screens.Retry(() => window.WaitForElement("input[data-field=proxy-address]").Input("not an address"));
        // Values of 99 redirects and 1 megabyte are both refused, along with the malformed
        // address, each on its own field.
        Screens.Retry(() => window.Find("input[data-field=maximum-redirects]").Input("99"));
        Screens.Retry(() => window.Find("input[data-field=stored-megabytes]").Input("1"));
        Screens.Retry(() => window.Find(".settings-dialog [data-action=ok]").Click());

        window.WaitForAssertion(() =>
        {
            Assert.Equal("SettingsPages_Network_Address_Invalid", window.Find("input[data-field=proxy-address]").GetAttribute("data-refusal"));
            Assert.Equal("SettingsPages_Network_Maximum_Invalid", window.Find("input[data-field=maximum-redirects]").GetAttribute("data-refusal"));
            Assert.Equal("SettingsPages_Network_Stored_Invalid", window.Find("input[data-field=stored-megabytes]").GetAttribute("data-refusal"));
        });
        // A refused OK leaves the dialog open.
        Assert.NotEmpty(window.FindAll(".settings-dialog"));
        // Nothing was kept, so the section still equals its defaults.
        Assert.Equal(NetworkSettings.Default, await app.Dispatcher.QueryAsync(new GetDesktopSettingsSection<NetworkSettings>()));
    }

    [Fact]
    public async Task A_manual_proxy_is_used_by_the_next_send_with_the_kept_password()
    {
        await using var proxy = await TestProxy.StartAsync();
        await using var app = await DesktopApp.StartAsync();
        // The section is saved straight through the dispatcher, starting from the defaults with
        // only the proxy changed; the password is kept by its own command.
        await app.Dispatcher.SendAsync(new SaveDesktopSettingsSection<NetworkSettings>(NetworkSettings.Default with
        {
            Proxy = new ProxySettings { Mode = ProxyMode.Manual, Address = proxy.Address, User = "alice" },
        }));
        await app.Dispatcher.SendAsync(new KeepProxyPassword("s3cret"));

        SendAnswer answer = await SendAsync(app, "http://shop.test/orders");

        Assert.Equal(200, answer.Response?.StatusCode);
        // The first request carries no credentials and gets a 407. The second carries the saved
        // user and the kept password. Both show the absolute URL that is sent to a proxy.
        Assert.Equal(["GET http://shop.test/orders", "GET http://shop.test/orders alice:s3cret"], proxy.Heard);
    }

    [Fact]
    public async Task The_redirects_the_body_kept_and_the_certificate_check_set_are_used_by_the_next_send()
    {
        await using var app = await DesktopApp.StartAsync();
        await using var server = await TestServer.StartAsync();
        await using var tls = await TestServer.StartAsync(TestCertificates.In(app.Folder));
        await app.Dispatcher.SendAsync(new SaveDesktopSettingsSection<NetworkSettings>(NetworkSettings.Default with
        {
            MaximumRedirects = 1,
            MaximumStoredBodyBytes = 10L * 1024 * 1024,
            ValidateCertificates = false,
        }));

        // One redirect, /hop/1 to /hop/0, is within the limit of 1, so the body arrives.
        SendAnswer oneHop = await SendAsync(app, server.Address + "hop/1");
        // /hop/2 needs two redirects, which is over the limit of 1.
        SendAnswer twoHops = await SendAsync(app, server.Address + "hop/2");
        // The 11 MB body is cut to the 10 MB limit: 10 × 1024 × 1024 = 10,485,760 bytes kept.
        SendAnswer big = await SendAsync(app, server.Address + "big");
        // The TLS server's certificate comes from an authority not yet trusted; the answer comes
        // through only because the check is off, and it is marked as unchecked.
        SendAnswer notChecked = await SendAsync(app, tls.Address);
        // The new section starts again from the defaults, so only redirect following differs from
        // them now.
        await app.Dispatcher.SendAsync(new SaveDesktopSettingsSection<NetworkSettings>(NetworkSettings.Default with { FollowRedirects = false }));
        // With following off, the redirect itself comes back, with the 302 status that
        // Results.Redirect sends.
        SendAnswer notFollowed = await SendAsync(app, server.Address + "hop/1");

        Assert.Equal("arrived", oneHop.Response?.BodyText);
        Assert.Equal(SendFailureReason.TooManyRedirects, twoHops.Failure?.Reason);
        Assert.True(big.Response?.Truncated);
        Assert.Equal(10L * 1024 * 1024, big.Response?.Size);
        Assert.True(notChecked.Response?.CertificateUnchecked);
        Assert.Equal(302, notFollowed.Response?.StatusCode);
    }

    [Fact]
    public async Task A_trusted_authority_lets_a_send_to_the_TLS_server_through_and_its_absence_stops_it()
    {
        await using var app = await DesktopApp.StartAsync();
        var material = TestCertificates.In(app.Folder);
        await using var server = await TestServer.StartAsync(material);
        await using var screens = ScreensOf(app);
        var window = screens.Render<DesktopWindowRoot>();

        // Sent before the authority is added, so the server's certificate fails validation.
        SendAnswer untrusted = await SendAsync(app, server.Address);

        OpenTheSettings(window, "certificates");
        PickAnAuthority(window, material.AuthorityFile);
        window.WaitForAssertion(() => Assert.Contains("CN=Renromex Test CA", window.Find(".certificate-authorities").TextContent));
        ApplyTheSettings(window);
        SendAnswer trusted = await SendAsync(app, server.Address);

        Assert.Null(untrusted.Response);
        Assert.Equal(SendFailureReason.Certificate, untrusted.Failure?.Reason);
        Assert.Equal(200, trusted.Response?.StatusCode);
        // The picked file's path is what the settings keep as a CA file.
        Assert.Equal([material.AuthorityFile], (await app.Dispatcher.QueryAsync(new GetDesktopSettingsSection<NetworkSettings>())).Authorities.CaFiles);
    }

    [Fact]
    public async Task A_client_certificate_kept_for_the_host_is_offered_to_it()
    {
        await using var app = await DesktopApp.StartAsync();
        var material = TestCertificates.In(app.Folder);
        await using var server = await TestServer.StartAsync(material);
        // The test authority is trusted through its file, on top of the system's, so the
        // client-certificate exchange is not stopped by server validation.
        await app.Dispatcher.SendAsync(new SaveDesktopSettingsSection<NetworkSettings>(NetworkSettings.Default with
        {
            Authorities = ConnectionTls.OfTheSystem with { CaFiles = [material.AuthorityFile] },
        }));
        await using var screens = ScreensOf(app);
        var window = screens.Render<DesktopWindowRoot>();

        OpenTheSettings(window, "certificates");
        Screens.Retry(() => window.WaitForElement("button[data-action=add-certificate]").Click());
        var dialog = window.WaitForElement("form.dialog");
        dialog.QuerySelector("input[data-field=host]")!.Input(server.HostAndPort);
        Screens.Retry(() => window.Find("form.dialog .tls-fields input[id$=-keystore]").Change(material.KeystoreFile));
        Screens.Retry(() => window.Find("form.dialog .tls-fields input[type=checkbox]").Change(true));
        // The password field is waited for after the checkbox is ticked.
        Screens.Retry(() => window.WaitForElement("form.dialog .tls-fields input[type=password]").Change(TestCertificates.KeystorePassword));
        Screens.Retry(() => window.Find("form.dialog [data-action=ok]").Click());
        window.WaitForAssertion(() => Assert.Contains(material.KeystoreFile, window.Find(".client-certificates").TextContent));
        Assert.Empty(window.FindAll("form.dialog"));
        ApplyTheSettings(window);

        SendAnswer answer = await SendAsync(app, server.Address);

        // The server's fallback answers with the subject of the client certificate it was offered,
        // so this shows the kept keystore was used.
        Assert.Contains("\"client\": \"CN=Renromex Test Client\"", answer.Response?.BodyText);
        Assert.DoesNotContain(TestCertificates.KeystorePassword, await File.ReadAllTextAsync(Path.Combine(app.Folder, "settings.json")));
    }

    [Fact]
    public async Task Certificate_files_that_do_not_read_are_refused_with_their_reason_and_not_kept()
    {
        await using var app = await DesktopApp.StartAsync();
        var material = TestCertificates.In(app.Folder);
        // A file that is named like a PEM file but holds only text.
        string notACertificate = Path.Combine(app.Folder, "not-a-certificate.pem");
        await File.WriteAllTextAsync(notACertificate, "not a certificate");
        await using var screens = ScreensOf(app);
        var window = screens.Render<DesktopWindowRoot>();
        OpenTheSettings(window, "certificates");

        // An authority file with no certificate in it.
        PickAnAuthority(window, notACertificate);
        window.WaitForAssertion(() => Assert.Equal(
            "SettingsPages_Authorities_Refused_NoCertificate",
            window.Find(".certificate-authorities [data-message]").GetAttribute("data-message")));
        Assert.Contains($"{notACertificate} holds no certificate", window.Find(".certificate-authorities").TextContent);

        // A keystore its password does not open.
        Screens.Retry(() => window.Find("button[data-action=add-certificate]").Click());
        Screens.Retry(() => window.WaitForElement("form.dialog input[data-field=host]").Input("127.0.0.1"));
        Screens.Retry(() => window.Find("form.dialog .tls-fields input[id$=-keystore]").Change(material.KeystoreFile));
        Screens.Retry(() => window.Find("form.dialog .tls-fields input[type=checkbox]").Change(true));
        // A wrong password, so the keystore cannot be opened and the dialog refuses it on the
        // Password field.
        Screens.Retry(() => window.WaitForElement("form.dialog .tls-fields input[type=password]").Change("wrong"));
        Screens.Retry(() => window.Find("form.dialog [data-action=ok]").Click());
        window.WaitForAssertion(() => Assert.Contains(
            $"Unreadable: {material.KeystoreFile}",
            window.Find("form.dialog .tls-refusal[data-field=Password]").TextContent));
        Screens.Retry(() => window.Find("form.dialog [data-action=cancel]").Click());

        window.WaitForAssertion(() => Assert.Empty(window.FindAll("form.dialog")));
        // Apply stays disabled because neither refused entry was added.
        Assert.True(window.Find(".settings-dialog [data-action=apply]").HasAttribute("disabled"));
        Assert.Equal(NetworkSettings.Default, await app.Dispatcher.QueryAsync(new GetDesktopSettingsSection<NetworkSettings>()));
    }

    [Fact]
    public async Task The_tool_windows_are_arranged_per_collection_and_kept_for_the_next_start()
    {
        string folder = DesktopApp.NewFolder();
        Guid shop, other;
        await using (var first = await DesktopApp.StartAsync(folder))
        {
            shop = (await first.Dispatcher.CreateCollectionAsync("Shop", default)).CreatedId!.Value;
            other = (await first.Dispatcher.CreateCollectionAsync("Other", default)).CreatedId!.Value;
            await using var screens = ScreensOf(first);
            var screen = screens.Render<CollectionScreen>(parameters => parameters.Add(shown => shown.Id, shop));
            // The collection tool window starts pressed; the history one is pressed next.
            screen.WaitForAssertion(() => Assert.Equal("true", screen.Find("button[data-tool-window=collection]").GetAttribute("aria-pressed")), TimeSpan.FromSeconds(5));
            Screens.Retry(() => screen.Find("button[data-tool-window=history]").Click());
            screen.WaitForAssertion(() => Assert.Equal("true", screen.Find("button[data-tool-window=history]").GetAttribute("aria-pressed")));
            // The frame shows the change before it hands it to be kept; the app stops once it has.
            var arrangements = first.Services.GetRequiredService<IWindowArrangements>();
            // The kept arrangement is read synchronously inside the retried assertion until the
            // shop's scope shows history open, so the app is not disposed before the change is
            // stored.
            screen.WaitForAssertion(() => Assert.True(arrangements.ReadAsync(RenromexWindowLayout.ScopeOf(shop), default)
                .GetAwaiter().GetResult().PositionOf(RenromexWindowLayout.History).IsOpen));
        }

        await using var app = await DesktopApp.StartAsync(folder);
        await using (var again = ScreensOf(app))
        {
            var shopAgain = again.Render<CollectionScreen>(parameters => parameters.Add(shown => shown.Id, shop));
            // After the restart, the shop collection comes back with history open.
            shopAgain.WaitForAssertion(() => Assert.Equal("true", shopAgain.Find("button[data-tool-window=history]").GetAttribute("aria-pressed")), TimeSpan.FromSeconds(5));
        }

        await using var next = ScreensOf(app);
        var otherOne = next.Render<CollectionScreen>(parameters => parameters.Add(shown => shown.Id, other));
        // The other collection has its own arrangement, still at the defaults: history closed,
        // collection open.
        otherOne.WaitForAssertion(() => Assert.Equal("false", otherOne.Find("button[data-tool-window=history]").GetAttribute("aria-pressed")), TimeSpan.FromSeconds(5));
        Assert.Equal("true", otherOne.Find("button[data-tool-window=collection]").GetAttribute("aria-pressed"));
    }

    /// <summary>A bUnit context over the app's services as <see cref="Screens.Of"/> gives. The kit's app frame
    /// and main window frame find the settings opener and the window arrangements through an injected
    /// <see cref="IServiceProvider"/>, which bUnit answers without the app's services behind it, so the app's
    /// own are handed to bUnit first.</summary>
    private static BunitContext ScreensOf(DesktopApp app)
    {
        var screens = new BunitContext();
        screens.Services.AddSingleton(app.Services.GetRequiredService<SettingsOpening>());
        screens.Services.AddSingleton(app.Services.GetRequiredService<IWindowArrangements>());
        // Loose mode answers any JavaScript call the test did not set up with a default value
        // instead of failing.
        screens.JSInterop.Mode = JSRuntimeMode.Loose;
        // Renders as an interactive server renderer.
        screens.Renderer.SetRendererInfo(new Microsoft.AspNetCore.Components.RendererInfo("Server", true));
        // Any service not registered above is resolved from the app.
        screens.Services.AddFallbackServiceProvider(app.Services);
        return screens;
    }

    /// <summary>Opens the settings from the app bar's menu, on <paramref name="page"/>.</summary>
    private static void OpenTheSettings(IRenderedComponent<DesktopWindowRoot> window, string page)
    {
        Screens.Retry(() => window.WaitForElement(".settings-menu > button").Click());
        Screens.Retry(() => window.WaitForElement("[data-action=settings]").Click());
        Screens.Retry(() => window.WaitForElement($".settings-dialog li[data-page={page}]").Click());
        // Returns once the chosen page's section is drawn.
        window.WaitForElement($".settings-dialog section[data-page={page}]");
    }

    /// <summary>Presses OK and waits for the dialog to close once the pages are applied.</summary>
    private static void ApplyTheSettings(IRenderedComponent<DesktopWindowRoot> window)
    {
        Screens.Retry(() => window.Find(".settings-dialog [data-action=ok]").Click());
        // The dialog closing shows that the pages were applied.
        window.WaitForAssertion(() => Assert.Empty(window.FindAll(".settings-dialog")), TimeSpan.FromSeconds(5));
    }

    /// <summary>Adds an authority the way a person does: the Add button, then the path in the file dialog.</summary>
    private static void PickAnAuthority(IRenderedComponent<DesktopWindowRoot> window, string file)
    {
        Screens.Retry(() => window.WaitForElement("button[data-action=add-authority]").Click());
        // The file dialog is a form with a path field; submitting it hands the path to the page.
        Screens.Retry(() => window.WaitForElement("#file-picking-path").Input(file));
        Screens.Retry(() => window.Find("form.file-picking").Submit());
        // Waits for the file dialog to close before the caller checks the list.
        window.WaitForAssertion(() => Assert.Empty(window.FindAll("form.file-picking")));
    }

    /// <summary>
    /// A plain GET through the dispatcher. The answer holds either a Response or a Failure with its
    /// reason.
    /// </summary>
    private static Task<SendAnswer> SendAsync(DesktopApp app, string url) =>
        app.Dispatcher.SendAsync(new SendRequest(new RequestDraft { Method = RequestMethod.Get, Url = url }));

    /// <summary>A certificate authority, a server certificate for 127.0.0.1 and a client's PKCS#12 keystore it
    /// issued, the authority and keystore written as files.</summary>
    private sealed record TestCertificates(X509Certificate2 Server, string AuthorityFile, string KeystoreFile)
    {
        /// <summary>
        /// Used both to write the keystore and to type it in the dialog, and checked not to appear
        /// in settings.json.
        /// </summary>
        public const string KeystorePassword = "keystore-password";

        public static TestCertificates In(string folder)
        {
            Directory.CreateDirectory(folder);
            using var authorityKey = RSA.Create(2048);
            var authorityRequest = new CertificateRequest("CN=Renromex Test CA", authorityKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Marks the certificate as a CA with no path length limit; the extension is critical.
            authorityRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            // Lets the authority sign certificates and CRLs; the extension is critical.
            authorityRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            authorityRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(authorityRequest.PublicKey, false));
            // Backdated a day so it is already valid when the test uses it, and valid for 30 days.
            using var authority = authorityRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));

            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            X509Certificate2 server = Issue(authority, "CN=127.0.0.1", "1.3.6.1.5.5.7.3.1", names.Build());
            using X509Certificate2 client = Issue(authority, "CN=Renromex Test Client", "1.3.6.1.5.5.7.3.2", null);

            string authorityFile = Path.Combine(folder, "test-ca.pem");
            File.WriteAllText(authorityFile, authority.ExportCertificatePem());
            string keystoreFile = Path.Combine(folder, "client.p12");
            // The keystore holds the client's certificate and private key, protected by the
            // password above.
            File.WriteAllBytes(keystoreFile, client.Export(X509ContentType.Pkcs12, KeystorePassword));
            return new TestCertificates(server, authorityFile, keystoreFile);
        }

        private static X509Certificate2 Issue(X509Certificate2 authority, string subject, string usage, X509Extension? names)
        {
            // Each issued certificate gets its own new 2048-bit key.
            using var key = RSA.Create(2048);
            var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Not a CA.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            // The given usage OID goes into an enhanced key usage extension.
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid(usage)], false));
            if (names is not null)
            {
                request.CertificateExtensions.Add(names);
            }
            // Signed by the authority's private key with a random 8-byte serial number, valid from
            // an hour ago for 7 days.
            using var issued = request.Create(authority, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddDays(7), RandomNumberGenerator.GetBytes(8));
            // Create returns a certificate without a private key, so the key is attached here.
            using var paired = issued.CopyWithPrivateKey(key);
            // Round-tripping through PKCS#12 gives a certificate that carries its own copy of the
            // key. It does not depend on `key` and `paired`, which are disposed on return.
            return X509CertificateLoader.LoadPkcs12(paired.Export(X509ContentType.Pkcs12), null);
        }
    }

    /// <summary>A server on 127.0.0.1, over HTTPS under the test server certificate when given one. It answers
    /// <c>/hop/n</c> with a redirect to <c>/hop/n-1</c> down to 0, <c>/big</c> with eleven megabytes, and anything
    /// else with the subject of the client certificate it was offered.</summary>
    private sealed class TestServer(WebApplication app, string address) : IAsyncDisposable
    {
        public string HostAndPort => new Uri(address).Authority;

        public string Address => address;

        public static async Task<TestServer> StartAsync(TestCertificates? tls = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // Port 0 lets the system pick a free port on loopback.
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen =>
            {
                if (tls is not null)
                {
                    // HTTPS is used only when certificates are given; otherwise the server speaks
                    // plain HTTP.
                    listen.UseHttps(https =>
                    {
                        https.ServerCertificate = tls.Server;
                        // A client certificate is asked for but not required, and any is accepted.
                        // Without one, the reported subject is null.
                        https.ClientCertificateMode = ClientCertificateMode.AllowCertificate;
                        https.AllowAnyClientCertificate();
                    });
                }
            }));
            var app = builder.Build();
            // Each hop goes down by one: /hop/2 redirects to /hop/1, then /hop/0, which answers
            // "arrived".
            app.MapGet("/hop/{n:int}", (int n) => n > 0 ? Results.Redirect($"/hop/{n - 1}") : Results.Text("arrived"));
            // 11 × 1024 × 1024 = 11,534,336 ASCII characters, which is more than the 10 MB limit
            // the tests set.
            app.MapGet("/big", () => Results.Text(new string('a', 11 * 1024 * 1024)));
            app.MapFallback((HttpContext context) => Results.Json(new { client = context.Connection.ClientCertificate?.Subject }));
            await app.StartAsync();
            // The bound address is known only after start, since port 0 was asked for.
            string at = app.Services.GetRequiredService<IServer>().Features.GetRequiredFeature<IServerAddressesFeature>().Addresses.First();
            // Ends in a slash, so callers append paths such as "hop/1" directly.
            return new TestServer(app, at.TrimEnd('/') + "/");
        }

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }
    }

    /// <summary>A forward proxy on 127.0.0.1 that asks for Basic credentials, then answers for the server
    /// itself; it hears each request as "METHOD target[ user:password]".</summary>
    private sealed class TestProxy(WebApplication app, string address) : IAsyncDisposable
    {
        public string Address => address;

        public List<string> Heard { get; } = [];

        public static async Task<TestProxy> StartAsync()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var app = builder.Build();
            // Assigned after start. The handler reads it only when a request comes, and the
            // address is not handed out before this method returns.
            TestProxy? proxy = null;
            app.Run(async context =>
            {
                // RawTarget keeps the absolute URL a client sends to a proxy, not just the path.
                string target = context.Features.GetRequiredFeature<IHttpRequestFeature>().RawTarget;
                // A Basic value is the base64 of "user:password", decoded here into that form.
                string? credentials = context.Request.Headers["Proxy-Authorization"].FirstOrDefault() is { } given
                    && given.StartsWith("Basic ", StringComparison.Ordinal)
                        ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(given["Basic ".Length..]))
                        : null;
                // Locked because requests may be handled at the same time.
                lock (proxy!.Heard)
                {
                    proxy.Heard.Add($"{context.Request.Method} {target}{(credentials is null ? string.Empty : " " + credentials)}");
                }

                if (credentials is null)
                {
                    // A 407 with a Basic challenge makes the client send the request again with
                    // credentials.
                    context.Response.StatusCode = StatusCodes.Status407ProxyAuthenticationRequired;
                    context.Response.Headers["Proxy-Authenticate"] = "Basic realm=\"test\"";
                    return;
                }

                await context.Response.WriteAsync("through the proxy");
            });
            await app.StartAsync();
            string at = app.Services.GetRequiredService<IServer>().Features.GetRequiredFeature<IServerAddressesFeature>().Addresses.First();
            // No trailing slash, so Address is the bare scheme, host and port.
            proxy = new TestProxy(app, at.TrimEnd('/'));
            return proxy;
        }

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }
    }
}
