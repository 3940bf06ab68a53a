/*
 * Parses the renromex command line and, when it asks for a run, composes the services and runs the
 * collection. RunAsync first builds a provider that holds only localization. It uses that provider
 * to pick the culture and the localized texts that the commands and help are built from. Parse
 * errors print their messages and then the matching help on the error writer. Parsed actions are
 * invoked as they stand. Anything else goes through RunCommand.Read and a check that the files
 * exist, then Compose builds the full provider, and CollectionRun's exit code is passed to the
 * console lifetime and returned.
 */
using System.CommandLine;
using System.CommandLine.Invocation;
using System.CommandLine.Parsing;
using SylaZa.Application.DependencyInjection;
using SylaZa.Cli.Workspace;
using SylaZa.Infrastructure.DependencyInjection;
using Jalronor.Sdk.Application.DependencyInjection;
using Jalronor.Sdk.Application.Generated;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Console;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Localization;
using Jalronor.Sdk.Localization.Cultures;
using Jalronor.Sdk.Localization.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace SylaZa.Cli;

/// <summary>Composes <c>renromex</c>: the desktop console machine, its localization, and the run
/// command.</summary>
internal sealed class RenromexCommandLine {
    /// <summary>
    /// The same name labels the help output and the desktop console machine, so both show the same
    /// program name.
    /// </summary>
    private const string CommandName = "renromex";

    private const string TheResources = "Resources";

    /// <summary>
    /// Only static members are used; the type still serves as the key that
    /// IStringLocalizer&lt;RenromexCommandLine&gt; looks its resources up by.
    /// </summary>
    private RenromexCommandLine() {
    }

    public async static Task<int> RunAsync(
        string[] args,
        CommandLineConsole console,
        Action<IServiceCollection> arrange,
        CancellationToken cancellationToken) {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(console);
        ArgumentNullException.ThrowIfNull(arrange);
        // One configuration feeds both the text-only provider and the full one, so both resolve
        // the same cultures.
        var configuration = Configuration();

        // This provider exists only to choose the culture and fetch texts, and it is disposed when
        // RunAsync returns.
        await using var texts = Localization(new ServiceCollection(), configuration).BuildServiceProvider();
        var selection = texts.GetRequiredService<ICultureSelection>().Resolve(
            System.Globalization.CultureInfo.CurrentUICulture.Name);
        // Both cultures are set before any command text is fetched, so descriptions, help and
        // later errors all come out in the chosen language.
        System.Globalization.CultureInfo.CurrentCulture = selection;
        System.Globalization.CultureInfo.CurrentUICulture = selection;

        var strings = texts.GetRequiredService<IStringLocalizer<RenromexCommandLine>>();
        var run = new SylaZa.Cli.Running.RunCommand(strings);
        var root = new RootCommand(strings["Cli_Description"]) { run };
        CommandLineHelp.Localize(root, CommandName, strings);

        var parsed = root.Parse(args);
        if (parsed.Errors.Count > 0) {
            foreach (var error in parsed.Errors)
                await console.Error.WriteLineAsync(error.Message).ConfigureAwait(false);
            await console.Error.WriteLineAsync().ConfigureAwait(false);

            // Help targets the command whose parse failed: "run --bogus" shows run's help, while
            // an unknown root token shows the root help.
            string[] fallback = parsed.CommandResult.Command is SylaZa.Cli.Running.RunCommand
                ? ["run", "--help"]
                : ["--help"];
            // Both of help's writers are the error writer, so standard output stays empty on a
            // usage error. Help's own exit code is discarded in favour of UsageError.
            _ = await root.Parse(fallback).InvokeAsync(Invocation(console.Error, console.Error), cancellationToken)
                .ConfigureAwait(false);
            return ExitCodes.UsageError;
        }

        // A parse that carries its own action is invoked directly, and its code is returned
        // without composing any services.
        if (parsed.Action is not null)
            return await parsed.InvokeAsync(Invocation(console.Output, console.Error), cancellationToken)
                .ConfigureAwait(false);

        // Read yields either arguments or an error text. The console's colour setting is passed
        // along so the arguments can carry it.
        var (arguments, readError) = run.Read(parsed, console.Color);
        if (readError is not null) {
            await console.Error.WriteLineAsync(readError).ConfigureAwait(false);
            return ExitCodes.UsageError;
        }
        // Only the first missing file is reported, and this happens before any service is built.
        if (arguments.FilesRead.FirstOrDefault(file => !File.Exists(file)) is { } missing) {
            await console.Error.WriteLineAsync(strings["Cli_Error_FileNotFound", missing].Value)
                .ConfigureAwait(false);
            return ExitCodes.UsageError;
        }

        await using var provider = Compose(arguments, configuration, arrange);
        var lifetime = provider.GetRequiredService<ConsoleDesktopLifetime>();
        var code = await new SylaZa.Cli.Running.CollectionRun(provider, arguments, console,
            strings).RunAsync(cancellationToken).ConfigureAwait(false);
        // The lifetime is told to quit with the run's code once the run has finished.
        lifetime.Quit(code);
        return code;
    }

    /// <summary>The application's services, the run's own, and the desktop console machine.</summary>
    private static ServiceProvider Compose(
        SylaZa.Cli.Running.RunArguments arguments,
        IConfiguration configuration,
        Action<IServiceCollection> arrange) {
        // The caller's registrations come first. Where this method registers the same service
        // again, the later registration is the one that resolution returns.
        var services = new ServiceCollection();
        arrange(services);
        services.AddDesktopConsoleMachine(CommandName);
        Localization(services, configuration);
        var sendOptions = new SylaZa.Cli.Sending.RunSendOptions(
            SendOptionsOf(arguments),
            arguments.ClientIdentity);
        services.AddSingleton(sendOptions);
        services.AddSingleton<SylaZa.Application.Sending.ISendOptionsSource>(sendOptions);
        services.AddWorkspaceInMemory()
            .AddRenromexApplication()
            .AddRenromexInfrastructure()
            .AddCollectionsInMemory();
        // This must follow AddRenromexInfrastructure, since it wraps the sender registered there.
        PresentTheClientIdentity(services, arguments.ClientPassphrase);

        // ValidateOnBuild makes a missing dependency fail here rather than mid-run, and
        // ValidateScopes throws when a scoped service is resolved from the root provider.
        return services.BuildServiceProvider(new ServiceProviderOptions {
            ValidateOnBuild = true,
            ValidateScopes = true,
        });
    }

    /// <summary>The run's send options: its validation, its proxy, its certificate authorities, and
    /// its deadline, each only when the command line named one.</summary>
    private static SylaZa.Application.Sending.SendOptions SendOptionsOf(SylaZa.Cli.Running.RunArguments arguments) {
        var options = new SylaZa.Application.Sending.SendOptions {
            ValidateCertificates = !arguments.Insecure,
            Proxy = arguments.Proxy is not null
                ? new SylaZa.Domain.Settings.ProxySettings {
                    Mode = SylaZa.Domain.Settings.ProxyMode.Manual,
                    Address = arguments.Proxy,
                }
                : new SylaZa.Domain.Settings.ProxySettings(),
            Authorities = new ConnectionTls {
                CaFiles = [.. arguments.CertificateAuthorities.Select(Path.GetFullPath)],
            },
        };
        // The deadline overrides SendOptions only when one was given; otherwise the record's own
        // Timeout is kept.
        return arguments.Timeout is { } wait ? options with { Timeout = wait } : options;
    }

    /// <summary>Replaces the infrastructure's sender with one that wraps it and offers the run's client
    /// identity to every host.</summary>
    private static void PresentTheClientIdentity(
        IServiceCollection services,
        string passphrase) {
        // The last IHttpSender registration is the one that resolution would return, so it is the
        // one that gets wrapped.
        var sending = services.Last(service => service.ServiceType == typeof(SylaZa.Application.Sending.IHttpSender));
        // Only a registration made by type can be rebuilt here, so a factory or instance
        // registration stops composition with this exception.
        var implementation = sending.ImplementationType
            ?? throw new InvalidOperationException("The infrastructure registers the sending without its type.");
        // The inner sender is built through ActivatorUtilities, so its constructor dependencies
        // still come from the container. Being transient, every resolution gets a new wrapper
        // around a new inner sender.
        services.Replace(ServiceDescriptor.Transient<SylaZa.Application.Sending.IHttpSender>(provider
            => new SylaZa.Cli.Sending.ClientIdentityForEveryHost(
                (SylaZa.Application.Sending.IHttpSender)ActivatorUtilities.CreateInstance(provider, implementation),
                provider.GetRequiredService<SylaZa.Cli.Sending.RunSendOptions>(),
                provider.GetRequiredService<ISecretStore>(),
                passphrase)));
    }

    /// <summary>Jalronor's localization, with the command line's own resources.</summary>
    private static IServiceCollection Localization(
        IServiceCollection services,
        IConfiguration configuration) {
        // Jalronor's localization reads its cultures from the in-memory configuration, namely
        // en-US and pt-BR with en-US as the default.
        services.AddJalronorLocalization(configuration);
        // This runs after AddJalronorLocalization, so this path wins.
        services.Configure<LocalizationOptions>(
            options => options.ResourcesPath = TheResources);
        // The collection is returned so that RunAsync can build the text-only provider in one
        // expression.
        return services;
    }

    /// <summary>The supported languages and the fallback, from defaults, so a copy of the program
    /// needs no file beside it.</summary>
    private static IConfiguration Configuration() => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> {
            ["Localization:DefaultCulture"] = "en-US",
            ["Localization:SupportedCultures:0"] = "en-US",
            ["Localization:SupportedCultures:1"] = "pt-BR",
        })
        .Build();

    /// <summary>An invocation that writes to the given writers and leaves process termination
    /// unhandled.</summary>
    private static InvocationConfiguration Invocation(TextWriter output, TextWriter error) => new() {
        Output = output,
        Error = error,
        ProcessTerminationTimeout = null,
    };
}
