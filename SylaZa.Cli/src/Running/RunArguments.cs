using System;
using System.Collections.Generic;
using System.Linq;
using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Cli.Running;

/// <summary>The parsed arguments of a command-line collection run.</summary>
internal sealed record RunArguments
{
    /// <summary>
    /// Default file name for the JSON report, used when no other path is given; JsonExport starts
    /// with this value and is set to null when the report is not written.
    /// </summary>
    public const string DefaultJsonExport = "renromex-report.json";

    /// <summary>
    /// Default file name for the JUnit XML report, used when no other path is given; JUnitExport
    /// starts with this value and is set to null when the report is not written.
    /// </summary>
    public const string DefaultJUnitExport = "renromex-report.xml";

    /// <summary>The .renromex file or folder to run.</summary>
    public required string Collection { get; init; }

    /// <summary>The optional <c>--environment</c> file or folder path.</summary>
    public string? Environment { get; init; }

    /// <summary>The optional <c>--globals</c> file or folder path.</summary>
    public string? Globals { get; init; }

    /// <summary>Pairs the various <c>--env *</c> options.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> EnvironmentVariables { get; init; } =
        Array.Empty<KeyValuePair<string, string>>();

    /// <summary>The request data file, either JSON or CSV.</summary>
    public string? IterationData { get; init; }

    /// <summary>The number of times to repeat the entire collection run.</summary>
    public int Iterations { get; init; } = 1;

    /// <summary>The names of the directories to filter by; only their requests and child folders are chosen.</summary>
    public IReadOnlyList<string> Folders { get; init; } = Array.Empty<string>();

    /// <summary>The duration to wait between every request or every batch.</summary>
    public TimeSpan Delay { get; init; } = TimeSpan.Zero;

    /// <summary>Whether to stop the tests at the first failure or not.</summary>
    public bool Bail { get; init; }

    /// <summary><c>true</c> to exclude TLS authentication for all network calls.</summary>
    public bool Insecure { get; init; }

    /// <summary>The proxy URI, if any.</summary>
    public string? Proxy { get; init; }

    /// <summary>The CA root bundles/certificates, if any.</summary>
    public IReadOnlyList<string> CertificateAuthorities { get; init; } = Array.Empty<string>();

    /// <summary>The mutually authenticated client TLS certificates, if any.</summary>
    public ClientIdentity? ClientIdentity { get; init; }

    /// <summary>The password protecting every encrypted private key file, if any.</summary>
    public string? ClientPassphrase { get; init; }

    /// <summary>The maximum duration to wait for a response from the remote service.</summary>
    public TimeSpan? Timeout { get; init; }

    /// <summary>The reporters to activate. Contains <see cref="ReporterKind.Cli"/> by default.</summary>
    public IReadOnlySet<ReporterKind> Reporters { get; init; } = new HashSet<ReporterKind> { ReporterKind.Cli };

    /// <summary>The path of the JSON report file, or <c>null</c> if unused.</summary>
    public string? JsonExport { get; init; } = DefaultJsonExport;

    /// <summary>The path of the JUnit XML report file, or <c>null</c> if unused.</summary>
    public string? JUnitExport { get; init; } = DefaultJUnitExport;

    /// <summary><c>false</c> to force disable colored output.</summary>
    public bool Color { get; init; } = true;

    /// <summary><c>true</c> to expose the inner executor logs in addition to the standard messages.</summary>
    public bool Verbose { get; init; }

    /// <summary>
    /// The paths of every input file the CLI will need to read.
    /// </summary>
    public IEnumerable<string> FilesRead => new[] { Collection, Environment, Globals, IterationData }
        .Concat(CertificateAuthorities)
        .Concat(ClientIdentity?.Files ?? Array.Empty<string>())
        .OfType<string>();
}
