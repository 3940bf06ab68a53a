/*
 * Defines the run subcommand's command-line surface and turns a parse result into a validated
 * RunArguments value or one localized error message. The constructor builds one positional
 * argument and the options, each with localized help text, and registers them. Read must get a
 * ParseResult produced against this command, because it looks each value up by these same option
 * instances. Read checks values in a fixed order and stops at the first failure, returning (null,
 * message) through Refused, or (arguments, null) on success. NumberOf and IdentityOf are helpers
 * that Read calls for numeric options and the client certificate.
 */
using System.CommandLine;
using System.Globalization;
using SylaZa.Contracts.Runs;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Microsoft.Extensions.Localization;

namespace SylaZa.Cli.Running;

/// <summary>
/// <c>renromex run</c> — executes a collection with Renromex and prints the report. It
/// takes the iteration count and iteration data, delay, bail, an environment, and
/// the reporters, the console one included.
/// </summary>
internal sealed class RunCommand : Command
{
    public const string CommandName = "run";

    /// <summary>
    /// Supplies both the help text built in the constructor and every error message that Read,
    /// NumberOf and Refused return.
    /// </summary>
    private readonly IStringLocalizer<RenromexCommandLine> _text;

    public RunCommand(IStringLocalizer<RenromexCommandLine> text) : base(CommandName, text["Cli_Run_Description"])
    {
        _text = text;

        Collection = new Argument<string>(text["Cli_HelpName_File"])
        {
            Description = text["Cli_Run_File"],
        };

        Environment = new Option<string?>("--environment", "-e")
        {
            Description = text["Cli_Run_Environment"],
            HelpName = text["Cli_HelpName_File"],
        };

        Globals = new Option<string?>("--globals", "-g")
        {
            Description = text["Cli_Run_Globals"],
            HelpName = text["Cli_HelpName_File"],
        };

        // Each value is meant to be name=value and is split in Read at its first '='.
        EnvironmentVariables = new Option<string[]>("--env-var")
        {
            Description = text["Cli_Run_EnvVar"],
            HelpName = text["Cli_HelpName_Variable"],
        };

        IterationData = new Option<string?>("--iteration-data", "-d")
        {
            Description = text["Cli_Run_IterationData"],
            HelpName = text["Cli_HelpName_File"],
        };

        // Iteration count, delay and timeout are taken as text and turned into integers by
        // NumberOf. A bad value then becomes a localized message that names the option and repeats
        // what was typed.
        IterationCount = new Option<string?>("--iteration-count", "-n")
        {
            Description = text["Cli_Run_IterationCount"],
            HelpName = text["Cli_HelpName_Count"],
        };

        Folders = new Option<string[]>("--folder")
        {
            Description = text["Cli_Run_Folder"],
            HelpName = text["Cli_HelpName_Folder"],
        };

        Delay = new Option<string?>("--delay-request")
        {
            Description = text["Cli_Run_Delay"],
            HelpName = text["Cli_HelpName_Milliseconds"],
        };

        Bail = new Option<bool>("--bail")
        {
            Description = text["Cli_Run_Bail"],
        };

        Insecure = new Option<bool>("--insecure")
        {
            Description = text["Cli_Run_Insecure"],
        };

        Proxy = new Option<string?>("--proxy")
        {
            Description = text["Cli_Run_Proxy"],
            HelpName = text["Cli_HelpName_Address"],
        };

        CertificateAuthorities = new Option<string[]>("--ca-cert")
        {
            Description = text["Cli_Run_CaCert"],
            HelpName = text["Cli_HelpName_File"],
        };

        ClientCertificate = new Option<string?>("--ssl-client-cert")
        {
            Description = text["Cli_Run_ClientCert"],
            HelpName = text["Cli_HelpName_File"],
        };

        ClientKey = new Option<string?>("--ssl-client-key")
        {
            Description = text["Cli_Run_ClientKey"],
            HelpName = text["Cli_HelpName_File"],
        };

        ClientPassphrase = new Option<string?>("--ssl-client-passphrase")
        {
            Description = text["Cli_Run_ClientPassphrase"],
            HelpName = text["Cli_HelpName_Passphrase"],
        };

        Timeout = new Option<string?>("--timeout-request")
        {
            Description = text["Cli_Run_Timeout"],
            HelpName = text["Cli_HelpName_Milliseconds"],
        };

        Reporters = new Option<string?>("--reporters", "-r")
        {
            Description = text["Cli_Run_Reporters"],
            HelpName = text["Cli_HelpName_Reporters"],
        };

        JsonExport = new Option<string?>("--reporter-json-export")
        {
            Description = text["Cli_Run_JsonExport"],
            HelpName = text["Cli_HelpName_File"],
        };

        JUnitExport = new Option<string?>("--reporter-junit-export")
        {
            Description = text["Cli_Run_JUnitExport"],
            HelpName = text["Cli_HelpName_File"],
        };

        NoColor = new Option<bool>("--no-color")
        {
            Description = text["Cli_Run_NoColor"],
        };

        Verbose = new Option<bool>("--verbose")
        {
            Description = text["Cli_Run_Verbose"],
        };

        // The collection file is the only positional argument and is required; GetRequiredValue in
        // Read depends on that.
        Arguments.Add(Collection);
        foreach (var option in new Option[]
                 {
                     Environment, Globals, EnvironmentVariables, IterationData, IterationCount, Folders, Delay,
                     Bail, Insecure, Proxy, CertificateAuthorities, ClientCertificate, ClientKey,
                     ClientPassphrase, Timeout, Reporters, JsonExport, JUnitExport, NoColor, Verbose,
                 })
        {
            Options.Add(option);
        }
    }

    private Argument<string> Collection { get; }

    private Option<string?> Environment { get; }

    private Option<string?> Globals { get; }

    private Option<string[]> EnvironmentVariables { get; }

    private Option<string?> IterationData { get; }

    private Option<string?> IterationCount { get; }

    private Option<string[]> Folders { get; }

    private Option<string?> Delay { get; }

    private Option<bool> Bail { get; }

    private Option<bool> Insecure { get; }

    private Option<string?> Proxy { get; }

    private Option<string[]> CertificateAuthorities { get; }

    private Option<string?> ClientCertificate { get; }

    private Option<string?> ClientKey { get; }

    private Option<string?> ClientPassphrase { get; }

    private Option<string?> Timeout { get; }

    private Option<string?> Reporters { get; }

    private Option<string?> JsonExport { get; }

    private Option<string?> JUnitExport { get; }

    private Option<bool> NoColor { get; }

    private Option<bool> Verbose { get; }

    /// <summary>
    /// The values the command line asked for, or the reason they are no good,
    /// found before the run has even started.
    /// </summary>
    public (RunArguments? Arguments, string? Problem) Read(ParseResult parsed, bool colorByDefault)
    {
        ArgumentNullException.ThrowIfNull(parsed);

        var values = new List<KeyValuePair<string, string>>();
        // A pair splits at its first '=', so "a=b=c" gives name "a" and value "b=c", and "a="
        // gives an empty value.
        foreach (var pair in parsed.GetValue(EnvironmentVariables) ?? [])
        {
            var separator = pair.IndexOf('=', StringComparison.Ordinal);
            // Covers both -1 (no '=' at all) and 0 (an empty name, as in "=x"); either refuses the
            // whole run.
            if (separator <= 0)
            {
                return Refused("Cli_Error_EnvVar", pair);
            }

            values.Add(KeyValuePair.Create(pair[..separator], pair[(separator + 1)..]));
        }

        // All three numbers are parsed before any is checked. When several are bad, the
        // iteration-count problem wins, then delay, then timeout.
        var (iterations, problem) = NumberOf(parsed, IterationCount);
        var (delayMilliseconds, delayProblem) = NumberOf(parsed, Delay);
        var (timeoutMilliseconds, timeoutProblem) = NumberOf(parsed, Timeout);
        problem ??= delayProblem ?? timeoutProblem;
        if (problem is not null)
        {
            return (null, problem);
        }

        // An absent count means one iteration. The refusal message gets the minimum, the maximum
        // and the rejected count, in that order.
        var count = iterations ?? 1;
        if (count is < RunLimits.MinimumIterations or > RunLimits.MaximumIterations)
        {
            return Refused("Cli_Error_IterationCount", RunLimits.MinimumIterations, RunLimits.MaximumIterations, count);
        }

        // An absent delay means none. Negative values are refused just like values above the
        // limit.
        var delay = delayMilliseconds ?? 0;
        if (delay is < 0 or > RunLimits.MaximumDelayMilliseconds)
        {
            return Refused("Cli_Error_Delay", RunLimits.MaximumDelayMilliseconds, delay);
        }

        // A null timeout does not match the pattern, so an absent timeout passes and Timeout stays
        // null below. Only 0 or negative values are refused.
        if (timeoutMilliseconds is < 1)
        {
            return Refused("Cli_Error_Timeout", timeoutMilliseconds);
        }

        var reporters = new HashSet<ReporterKind>();
        // Without --reporters only "cli" is used. The list is split on commas with trimming and
        // empty entries dropped, so "cli, json," gives two names. Repeats collapse in the set, and
        // a value of only commas leaves the set empty.
        foreach (var name in (parsed.GetValue(Reporters) ?? "cli").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // TryParse also accepts numeric text such as "1" and undefined numbers. IsDefined
            // rejects the undefined ones, and the digit test rejects numeric text that would map
            // to a real member. Matching ignores case. name[0] always exists because empty entries
            // were removed.
            if (!Enum.TryParse<ReporterKind>(name, ignoreCase: true, out var kind) || !Enum.IsDefined(kind) || char.IsDigit(name[0]))
            {
                return Refused("Cli_Error_Reporter", name);
            }

            reporters.Add(kind);
        }

        var jsonExport = parsed.GetValue(JsonExport);
        var jUnitExport = parsed.GetValue(JUnitExport);
        // Giving an export path turns its reporter on even when --reporters does not list it.
        if (jsonExport is not null)
        {
            reporters.Add(ReporterKind.Json);
        }

        if (jUnitExport is not null)
        {
            reporters.Add(ReporterKind.JUnit);
        }

        var proxy = parsed.GetValue(Proxy);
        // The proxy is only validated when one was given.
        if (proxy is not null && !ProxySettings.IsValidAddress(proxy))
        {
            return Refused("Cli_Error_Proxy", proxy);
        }

        var certificate = parsed.GetValue(ClientCertificate);
        var key = parsed.GetValue(ClientKey);
        var passphrase = parsed.GetValue(ClientPassphrase);
        // A key or passphrase without a certificate is refused. A certificate alone is accepted.
        if (certificate is null && (key is not null || passphrase is not null))
        {
            return Refused("Cli_Error_KeyWithoutCertificate");
        }

        // The export paths fall back to fixed file names even when their reporter is off. Colour
        // comes from the caller's default, and --no-color can only turn it off, never on.
        var run = new RunArguments
        {
            Collection = parsed.GetRequiredValue(Collection),
            Environment = parsed.GetValue(Environment),
            Globals = parsed.GetValue(Globals),
            EnvironmentVariables = values,
            IterationData = parsed.GetValue(IterationData),
            Iterations = count,
            Folders = parsed.GetValue(Folders) ?? [],
            Delay = TimeSpan.FromMilliseconds(delay),
            Bail = parsed.GetValue(Bail),
            Insecure = parsed.GetValue(Insecure),
            Proxy = proxy,
            CertificateAuthorities = parsed.GetValue(CertificateAuthorities) ?? [],
            ClientIdentity = certificate is null ? null : IdentityOf(certificate, key, passphrase is not null),
            ClientPassphrase = passphrase,
            Timeout = timeoutMilliseconds is { } milliseconds ? TimeSpan.FromMilliseconds(milliseconds) : null,
            Reporters = reporters,
            JsonExport = jsonExport ?? "renromex-report.json",
            JUnitExport = jUnitExport ?? "renromex-report.xml",
            Color = colorByDefault && !parsed.GetValue(NoColor),
            Verbose = parsed.GetValue(Verbose),
        };
        return (run, null);
    }

    private (int? Value, string? Problem) NumberOf(ParseResult parsed, Option<string?> option)
    {
        // An absent option yields (null, null), so callers substitute their own defaults.
        var raw = parsed.GetValue(option);
        if (raw is null)
        {
            return (null, null);
        }

        // Only a leading sign is allowed: "+5" gives 5 and "-3" gives -3 (later range checks still
        // apply). Spaces, decimals, group separators and values outside the int range fail and
        // produce the not-a-number message. The invariant culture keeps parsing independent of the
        // user's locale.
        return int.TryParse(raw, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value)
            ? (value, null)
            : (null, _text["Cli_Error_NotANumber", option.Name, raw].Value);
    }

    /// <summary>
    /// PKCS#12 for a .p12 or .pfx file, PEM otherwise —
    /// `--ssl-client-key` only applies to the latter.
    /// </summary>
    private static ClientIdentity IdentityOf(string certificate, string? key, bool hasPassword)
    {
        // The extension is lowercased, so ".P12" and ".PFX" also select PKCS#12.
        var extension = Path.GetExtension(certificate).ToLowerInvariant();
        // Any other extension, or none, is treated as PEM. Without a key file, the certificate
        // file itself is passed as the key, so a PEM holding both works. For PKCS#12 the key
        // argument is ignored.
        return extension is ".p12" or ".pfx"
            ? ClientIdentity.Pkcs12(certificate, hasPassword)
            : ClientIdentity.Pem(certificate, key ?? certificate, hasPassword);
    }

    /// <summary>
    /// Looks up the localized message by key and formats it with the given values; the arguments
    /// half is always null.
    /// </summary>
    private (RunArguments? Arguments, string? Problem) Refused(string key, params object?[] values) =>
        (null, _text[key, values].Value);
}
