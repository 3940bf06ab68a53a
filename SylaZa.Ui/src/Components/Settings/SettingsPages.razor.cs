/*
 * Builds the Settings dialog as a Blazor component. It hands three page descriptions to the shared
 * SettingsDialog and lays a client certificate editor over it while a certificate is being added
 * or edited. Every edit changes a draft held here (the network draft, the certificate list, the
 * authority files) and then dispatches a ReviewSettings query comparing that draft with the last
 * kept values. The newest SettingsReview decides each page's change and completeness flags and the
 * field errors. Applying re-reads the stored section, lays the draft over it, saves it, then
 * resets the kept values and reviews again.
 */
using System.Collections.Generic;
using System.Globalization;
using SylaZa.Application.CommandLine;
using SylaZa.Application.Settings;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Application.Commands;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using SylaZa.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Settings;

// The Settings dialog: the pages the shared settings scaffold shows — General,
// Network and Certificates — and the client certificate editor over them.
public sealed class SettingsPages : ComponentBase
{
    // One choice each for the proxy mode, kept in the order the pages show them.
    private static readonly ProxyMode[] ProxyModes = { ProxyMode.System, ProxyMode.None, ProxyMode.Manual };

    // Keys the scaffold knows the pages by.
    private const string GeneralCategory = "general";
    private const string NetworkCategory = "network";
    private const string CertificatesCategory = "certificates";

    /// <summary>
    /// Unique per component instance. The radio group's name comes from it, and so does every
    /// Network page input id, by adding a suffix such as "-address", so two open dialogs do not
    /// share a group or an id. The N format writes the Guid as 32 hex digits without hyphens.
    /// </summary>
    private readonly string _proxyName = $"network-proxy-{Guid.NewGuid():N}";
    /// <summary>
    /// Filled in OnInitializedAsync before its first await; until then the scaffold would get an
    /// empty list.
    /// </summary>
    private IReadOnlyList<SettingsPage> _pages = Array.Empty<SettingsPage>();
    /// <summary>
    /// The network section as last read or saved. The draft is built from it, and each review
    /// compares against it.
    /// </summary>
    private NetworkSettings _networkKept = NetworkSettings.Default;
    /// <summary>
    /// The editable copy behind the Network page, replaced whole by every change that goes through
    /// ChangeTheNetworkAsync.
    /// </summary>
    private NetworkDraft _network = NetworkDraft.Of(NetworkSettings.Default);
    /// <summary>
    /// The last review kept by ReviewNowAsync. It starts as Unchanged, so the pages have flags to
    /// report before the first answer comes back.
    /// </summary>
    private SettingsReview _review = SettingsReview.Unchanged;
    /// <summary>
    /// The review most recently started; ReviewedAsync waits on it and the Settle hooks use that
    /// wait.
    /// </summary>
    private Task _reviewing = Task.CompletedTask;
    /// <summary>
    /// Counts the reviews started. Each review takes the next number and keeps its answer only if
    /// no later review began while it waited.
    /// </summary>
    private int _reviewed;
    /// <summary>
    /// Whether a proxy password is already stored. It drives the password hint and, in
    /// ApplyNetworkAsync, decides whether an empty user removes a stored password.
    /// </summary>
    private bool _passwordKept;
    private CommandLineState _commandLine = CommandLineState.Unavailable;
    /// <summary>
    /// The result of the last install attempt in this dialog, null until the install button is
    /// used; InstallationState and the General page read it.
    /// </summary>
    private CommandLineInstallation? _installation;
    /// <summary>
    /// True only while InstallTheCommandAsync runs; the install button is shown busy and disabled
    /// from it.
    /// </summary>
    private bool _installing;
    /// <summary>
    /// The client certificates as last read or saved, handed to each review so the draft list can
    /// be compared with them.
    /// </summary>
    private IReadOnlyList<HostClientCertificate> _certificatesKept = Array.Empty<HostClientCertificate>();
    /// <summary>
    /// The editable certificate list. Every change to it is followed by LayOutTheCertificates, so
    /// the table's rows are rebuilt from it.
    /// </summary>
    private List<ClientCertificateRow> _certificates = new();
    /// <summary>
    /// The rows the certificate table shows, keyed by host through KeyOf and rebuilt whole after
    /// each list change.
    /// </summary>
    private TableRows<ClientCertificateRow> _certificateRows = TableRows<ClientCertificateRow>.Of(Array.Empty<ClientCertificateRow>(), KeyOf);
    /// <summary>
    /// Hosts of certificates that came from the file and were removed in this draft. On apply they
    /// are passed so their stored passwords go, and a review counts any entry here as a change.
    /// </summary>
    private List<string> _forgotten = new();
    private ClientCertificateRow? _selectedCertificate;
    /// <summary>
    /// Null while no editor is open. (null, null) means a new certificate is being added; a row
    /// with its list index means that row is being edited in place.
    /// </summary>
    private (ClientCertificateRow? Row, int? Index)? _editing;
    /// <summary>
    /// The authority choice as last read or saved, with the only-these flag cleared whenever it
    /// lists no file.
    /// </summary>
    private ConnectionTls _authoritiesKept = ConnectionTls.OfTheSystem;
    /// <summary>
    /// The authority files in the draft, in the order they were added. One file may yield several
    /// rows in _authorities.
    /// </summary>
    private List<string> _authorityFiles = new();
    /// <summary>
    /// The rows the resolver gave for those files; each carries the file it came from, which
    /// removal uses to drop them together.
    /// </summary>
    private List<CertificateAuthorityRow> _authorities = new();
    private TableRows<CertificateAuthorityRow> _authorityRows = TableRows<CertificateAuthorityRow>.Of(Array.Empty<CertificateAuthorityRow>(), KeyOf);
    /// <summary>
    /// The state of the only-these checkbox. AuthoritiesChosen ignores it while no file is listed.
    /// </summary>
    private bool _onlyTheseAuthorities;
    private CertificateAuthorityRow? _selectedAuthority;
    /// <summary>
    /// The refusal of the last file the user picked. It is shown as a banner until closed, until
    /// the next pick, or until certificates are applied.
    /// </summary>
    private Said? _authorityRefused;

    // How the dialog is closed — up to whatever opened it.
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Sends the queries and commands that read, review and save settings, pick files, and install
    /// the command line.
    /// </summary>
    [Inject]
    private IDispatcher Dispatcher { get; set; } = default!;

    /// <summary>
    /// Puts a text on the desktop clipboard, together with the localized message passed with it.
    /// </summary>
    [Inject]
    private WindowCopying Copying { get; set; } = default!;

    [Inject]
    private IStringLocalizer<SettingsPages> Text { get; set; } = default!;

    /// <summary>
    /// Supplies the current UTC time and the local zone used by IsExpired and LastDayOf.
    /// </summary>
    [Inject]
    private TimeProvider Clock { get; set; } = default!;

    /// <summary>
    /// Which kind of host the dialog runs in, given by an ancestor; only the Demo value changes
    /// anything in this component.
    /// </summary>
    [CascadingParameter]
    private DesktopHostKind Host { get; set; }

    // The demo host has no certificates to edit, and says so. Null where the
    // editor is available.
    private string? CertificatesUnavailableKey =>
        Host == DesktopHostKind.Demo ? "SettingsPages_Certificates_UnavailableInTheDemo" : null;

    /// <summary>
    /// The localized text for that key, or null. When it is set, it disables adding on the
    /// Certificates page, takes the place of both tables' empty text, and stops
    /// KeepTheAuthoritiesAsync from reading files.
    /// </summary>
    private string? CertificatesUnavailable => CertificatesUnavailableKey is { } key ? Text[key].Value : null;

    // What the Command line page says of the install: installed, in need of
    // an administrator, or failed.
    private string? InstallationState => _commandLine.Installed
        ? "installed"
        : _installation?.Outcome switch
        {
            CommandLineInstallOutcome.NeedsAdministrator => "needs-administrator",
            CommandLineInstallOutcome.Failed => "failed",
            _ => null
        };

    // The key of the hint shown while a proxy password is kept.
    private string? PasswordHint => _passwordKept ? "SettingsPages_Network_Password_Kept" : null;

    /// <summary>
    /// Built anew on every read, so the labels are looked up again on each render. The host column
    /// takes 30%, the format a fixed width, and the file column the rest.
    /// </summary>
    private IReadOnlyList<DataColumn> CertificateColumns => new[]
    {
        new DataColumn { Label = Text["SettingsPages_Certificates_Host"], Width = "30%" },
        new DataColumn { Label = Text["SettingsPages_Certificates_Format"], Width = "6rem" },
        new DataColumn { Label = Text["SettingsPages_Certificates_File"] }
    };

    /// <summary>
    /// Same as the certificate columns: subject at 40%, validity at a fixed width wide enough for a
    /// date, file taking the rest.
    /// </summary>
    private IReadOnlyList<DataColumn> AuthorityColumns => new[]
    {
        new DataColumn { Label = Text["SettingsPages_Authorities_Subject"], Width = "40%" },
        new DataColumn { Label = Text["SettingsPages_Authorities_Validity"], Width = "11rem" },
        new DataColumn { Label = Text["SettingsPages_Authorities_File"] }
    };

    // The authority the Authorities page is about, when there is one.
    private CertificateAuthorityRow? SelectedAuthority => _selectedAuthority;

    // The authority choice the draft stands for, to be judged and kept.
    private ConnectionTls AuthoritiesChosen => new()
    {
        CaFiles = _authorityFiles.ToArray(),
        OnlyCustomAuthorities = _onlyTheseAuthorities && _authorityFiles.Count > 0
    };

    // The client certificate the Certificates page is about, when there is one.
    private ClientCertificateRow? SelectedCertificate => _selectedCertificate;

    // Why the proxy's address fails, when it does.
    private Said? AddressRefusal => _review.AddressValid
        ? null
        : new Said("SettingsPages_Network_Address_Invalid");

    /// <summary>
    /// The address refusal put through the localizer, or null so the field shows no error.
    /// </summary>
    private string? AddressError => AddressRefusal?.In(Text);

    // Why the redirect maximum fails, when it does.
    private Said? MaximumRefusal => _review.MaximumValid
        ? null
        : new Said("SettingsPages_Network_Maximum_Invalid", 0, 50);

    /// <summary>
    /// Null while the latest review accepts the maximum; otherwise the refusal's text with the two
    /// values it was built with.
    /// </summary>
    private string? MaximumError => MaximumRefusal?.In(Text);

    // Why the stored limit fails, when it does.
    private Said? StoredRefusal => _review.StoredValid
        ? null
        : new Said("SettingsPages_Network_Stored_Invalid", NetworkDraft.FewestStoredMegabytes, NetworkDraft.MostStoredMegabytes);

    /// <summary>
    /// The stored limit's refusal in the dialog's language, its bounds being NetworkDraft's fewest
    /// and most megabytes.
    /// </summary>
    private string? StoredError => StoredRefusal?.In(Text);

    /// <summary>
    /// Describes the three pages in the order given. General never reports a change and applies
    /// nothing. Network is complete only when the address, maximum and stored limit all pass the
    /// latest review. Network and Certificates hand over ReviewedAsync as Settle, which completes
    /// only once no review is running, and each page's HasChanges reads the latest _review.
    /// </summary>
    private IReadOnlyList<SettingsPage> PagesOfRenromex() => new[]
    {
        new SettingsPage
        {
            // Content takes a method group: the scaffold passes its busy flag and gets the page's
            // render fragment back.
            Key = GeneralCategory,
            Name = Text["SettingsPages_General"],
            // Terms that reach the General page: the command line, terminal
            // and CLI.
            Keywords = new[]
            {
                Text["SettingsPages_CommandLine"],
                Text["SettingsPages_General_Keyword_Terminal"],
                Text["SettingsPages_General_Keyword_Cli"]
            },
            Content = GeneralPage,
            HasChanges = () => false,
            Apply = _ => Task.CompletedTask
        },
        new SettingsPage
        {
            Key = NetworkCategory,
            Name = Text["SettingsPages_Network"],
            // Terms that reach the Network page: proxy, certificate checking,
            // redirects and responses.
            Keywords = new[]
            {
                Text["SettingsPages_Network_Keyword_Proxy"],
                Text["SettingsPages_Network_Keyword_Certificate"],
                Text["SettingsPages_Network_Keyword_Redirect"],
                Text["SettingsPages_Network_Keyword_Response"]
            },
            Content = NetworkPage,
            HasChanges = () => _review.NetworkChanged,
            IsComplete = () => _review.AddressValid && _review.MaximumValid && _review.StoredValid,
            Settle = _ => ReviewedAsync(),
            Apply = ApplyNetworkAsync
        },
        new SettingsPage
        {
            Key = CertificatesCategory,
            Name = Text["SettingsPages_Certificates"],
            // Terms that reach the Certificates page: certificates, client
            // ones, TLS and the authorities a connection is judged against.
            Keywords = new[]
            {
                Text["SettingsPages_Certificates_Keyword_Certificate"],
                Text["SettingsPages_Certificates_Keyword_Client"],
                Text["SettingsPages_Certificates_Keyword_Tls"],
                Text["SettingsPages_Certificates_Keyword_Authority"]
            },
            Content = CertificatesPage,
            HasChanges = () => _review.CertificatesChanged,
            Settle = _ => ReviewedAsync(),
            Apply = ApplyCertificatesAsync
        }
    };

    /// <summary>
    /// The pages are set before the first await, so they exist on the first render. The network
    /// read ends with a review, so _review reflects the loaded settings before the command line is
    /// asked about.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Built once; the page objects hold delegates that read this component's fields, so they
        // never need rebuilding.
        _pages = PagesOfRenromex();
        await ReadTheNetworkAsync();
        // Last, after the network read; if it fails, the General page shows its unavailable hint.
        await ReadTheCommandLineAsync();
    }

    /// <summary>
    /// Always renders the scaffold. The certificate editor follows it only while _editing holds a
    /// value, and it takes its host list from the latest review.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsDialog>(0);
        builder.AddComponentParameter(1, nameof(SettingsDialog.Pages), _pages);
        builder.AddComponentParameter(2, nameof(SettingsDialog.OnClose), EventCallback.Factory.Create(this, OnClose));
        builder.CloseComponent();
        if (_editing is { } editing)
        {
            builder.OpenComponent<ClientCertificateDialog>(3);
            builder.AddComponentParameter(4, nameof(ClientCertificateDialog.Row), editing.Row);
            builder.AddComponentParameter(5, nameof(ClientCertificateDialog.Hosts), _review.Hosts);
            // Save goes to KeepCertificateAsync, which writes the row into the list, closes the
            // editor and reviews.
            builder.AddComponentParameter(6, nameof(ClientCertificateDialog.OnSave),
                EventCallback.Factory.Create<ClientCertificateRow>(this, KeepCertificateAsync));
            // Cancel only clears _editing. Since the callback is created with this component as
            // receiver, the component renders again and the editor leaves the tree.
            builder.AddComponentParameter(7, nameof(ClientCertificateDialog.OnCancel),
                EventCallback.Factory.Create(this, () => _editing = null));
            builder.CloseComponent();
        }
    }

    // Whether the command line is installed, and where, for the Command line
    // page.
    private async Task ReadTheCommandLineAsync()
    {
        // Only I/O and access failures become Unavailable; any other exception leaves the method
        // and initialization with it.
        try
        {
            _commandLine = await Dispatcher.QueryAsync(new GetCommandLine());
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            _commandLine = CommandLineState.Unavailable;
        }
    }

    // Copies the command's path onto the desktop clipboard.
    private Task CopyThePathAsync()
        => _commandLine.CommandPath is { } path
            ? Copying.CopyAsync(path, Text["SettingsPages_CommandLine_PathCopied"])
            : Task.CompletedTask;

    // Copies the given terminal command — the one to run as an administrator —
    // onto the desktop clipboard.
    private Task CopyTheCommandAsync(string command)
        => Copying.CopyAsync(command, Text["SettingsPages_CommandLine_CommandCopied"]);

    // Installs the command line. Disabled while it is running, so it cannot be
    // begun twice at once.
    private async Task InstallTheCommandAsync()
    {
        // Set before the first await, so the render that happens while the install runs shows the
        // button busy and disabled.
        _installing = true;
        try
        {
            _installation = await Dispatcher.SendAsync(new InstallCommandLine());
            // Only the Installed outcome marks the state installed, via a with-expression that
            // keeps CommandPath and the rest. Any other outcome keeps the state as read and is
            // shown through _installation instead.
            _commandLine = _installation.Outcome == CommandLineInstallOutcome.Installed
                ? _commandLine with
                {
                    Installed = true
                }
                : _commandLine;
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            // An I/O or access failure counts as a failed install, so the page shows the failure
            // hint.
            _installation = CommandLineInstallation.Failed;
        }
        finally
        {
            // In finally, so an exception not caught above still re-enables the button.
            _installing = false;
        }
    }

    // The draft behind the page, and the one it is reverted to: the network
    // section, and whether a proxy password is kept. A failed read keeps the
    // defaults, and says nothing.
    private async Task ReadTheNetworkAsync()
    {
        try
        {
            // A failure here leaves _networkKept as it was, which is NetworkSettings.Default on
            // first load, and the draft below is built from that.
            _networkKept = await Dispatcher.QueryAsync(new GetDesktopSettingsSection<NetworkSettings>());
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
        }

        // The draft, the certificate list and the authority files all come from the same kept
        // section, so they match what the review compares against.
        _network = NetworkDraft.Of(_networkKept);
        KeepTheCertificates(_networkKept.ClientCertificates);
        // Awaited because it may ask the resolver for every listed file before the review below
        // runs.
        await KeepTheAuthoritiesAsync(_networkKept.Authorities);
        try
        {
            // Only an access failure is caught here; it is taken to mean no password is kept.
            _passwordKept = await Dispatcher.QueryAsync(new IsProxyPasswordKept());
        }
        catch (UnauthorizedAccessException)
        {
            _passwordKept = false;
        }

        // One review after everything is loaded, so the pages' flags and errors start from the
        // stored settings.
        await ReviewAsync();
    }

    // What a change would do, asked of the handlers. The review started last
    // is the one the scaffold waits for.
    private Task ReviewAsync()
    {
        // Started first and then recorded, so _reviewing always names the newest review. Callers
        // may await it or not.
        Task reviewing = ReviewNowAsync();
        _reviewing = reviewing;
        return reviewing;
    }

    // Waits for the review that is running — and again, when a newer one was
    // started meanwhile.
    private async Task ReviewedAsync()
    {
        // Loops because _reviewing can be replaced during the await. If review A runs and review B
        // starts meanwhile, the first await ends with A; the check then sees B unfinished and
        // awaits it too. A review that throws ends the wait with that exception.
        while (!_reviewing.IsCompleted)
        {
            await _reviewing;
        }
    }

    // Asks for a review; only the latest one asked is kept.
    private async Task ReviewNowAsync()
    {
        // The question is built before any await. The certificate list is copied to an array, so
        // later edits do not change what is asked, and forgotten certificates count only as
        // whether there are any.
        var ask = new ReviewSettings(_network,
            _networkKept,
            _certificates.ToArray(),
            _certificatesKept,
            _forgotten.Count > 0,
            AuthoritiesChosen,
            _authoritiesKept);
        // Numbered before the await. Example: reviews 1 and 2 start in that order; if 1 answers
        // last, its number no longer equals _reviewed (2) and its answer is dropped, so an older
        // answer never overwrites a newer one.
        int reviewed = ++_reviewed;
        var review = await Dispatcher.QueryAsync(ask);
        if (reviewed == _reviewed)
        {
            _review = review;
        }
    }

    // Applies the draft's edit, then asks what that would mean.
    private Task ChangeTheNetworkAsync(Func<NetworkDraft, NetworkDraft> change)
    {
        // Each setter below passes a function from draft to draft. The draft is replaced before
        // the review starts, so the review sees the edit.
        _network = change(_network);
        return ReviewAsync();
    }

    private Task ValidateCertificatesAsync(bool validate)
        => ChangeTheNetworkAsync(network => network with
        {
            ValidateCertificates = validate
        });

    // A proxy mode's name for the dialog, and its value to the radio group.
    private string ProxyLabel(ProxyMode mode) => mode switch
    {
        ProxyMode.None => Text["SettingsPages_Network_Proxy_None"],
        ProxyMode.Manual => Text["SettingsPages_Network_Proxy_Manual"],
        _ => Text["SettingsPages_Network_Proxy_System"]
    };

    /// <summary>
    /// The enum's name in lower case; for example, Manual gives "manual". Each mode gets a distinct
    /// value in the shared radio group.
    /// </summary>
    private static string ProxyValue(ProxyMode mode) => mode.ToString().ToLowerInvariant();

    private Task ChooseProxyAsync(ProxyMode mode)
        => ChangeTheNetworkAsync(network => network with
        {
            Mode = mode
        });

    /// <summary>
    /// Text fields keep the raw string typed. Whether an address, maximum or stored limit is valid
    /// comes back from the review, not from these setters.
    /// </summary>
    private Task AddressAsync(string address)
        => ChangeTheNetworkAsync(network => network with
        {
            Address = address
        });

    private Task UserAsync(string user)
        => ChangeTheNetworkAsync(network => network with
        {
            User = user
        });

    private Task PasswordAsync(string password)
        => ChangeTheNetworkAsync(network => network with
        {
            Password = password
        });

    private Task BypassAsync(string bypass)
        => ChangeTheNetworkAsync(network => network with
        {
            Bypass = bypass
        });

    private Task FollowRedirectsAsync(bool follow)
        => ChangeTheNetworkAsync(network => network with
        {
            FollowRedirects = follow
        });

    /// <summary>
    /// Kept as typed, even while empty or not a number; MaximumValid in the next review says
    /// whether it passes.
    /// </summary>
    private Task MaximumAsync(string maximum)
        => ChangeTheNetworkAsync(network => network with
        {
            Maximum = maximum
        });

    private Task StoredAsync(string stored)
        => ChangeTheNetworkAsync(network => network with
        {
            Stored = stored
        });

    // Saves the section — the draft laid over what the file says, so what the
    // page does not show is kept — along with the password's edit.
    private async Task ApplyNetworkAsync(CancellationToken cancellationToken)
    {
        // The section is read afresh rather than taken from _networkKept, and the draft is laid
        // over it, so the fields this page does not edit keep whatever the file holds now.
        NetworkSettings section = await Dispatcher.QueryAsync(new GetDesktopSettingsSection<NetworkSettings>(), cancellationToken);
        NetworkSettings chosen = _network.Over(section);
        // Judged on the user being saved. An empty user drops a stored password; a user with a
        // typed password stores that password; a user with an empty password field leaves any
        // stored password as it is. Example: user set and nothing typed leaves _passwordKept
        // unchanged and sends no command.
        if (chosen.Proxy.User.Length == 0 && _passwordKept)
        {
            await Dispatcher.SendAsync(new KeepProxyPassword(null), cancellationToken);
            // Cleared only after the command returns, so a failure leaves the hint showing a
            // password is still kept.
            _passwordKept = false;
        }
        else if (chosen.Proxy.User.Length > 0 && _network.Password.Length > 0)
        {
            await Dispatcher.SendAsync(new KeepProxyPassword(_network.Password), cancellationToken);
            _passwordKept = true;
        }

        // Saved after the password step. If that step throws, the section is not saved and the
        // kept values stay as they were.
        await Dispatcher.SendAsync(new SaveDesktopSettingsSection<NetworkSettings>(chosen), cancellationToken);
        _networkKept = chosen;
        // The new kept values and a fresh draft from them, then a review, so later reviews compare
        // against what was just saved.
        _network = NetworkDraft.Of(chosen);
        await ReviewAsync();
    }

    // Takes the kept certificates for the draft: nothing forgotten, the
    // selection kept by its host.
    private void KeepTheCertificates(IReadOnlyList<HostClientCertificate> certificates)
    {
        // The selected host is read before the list is replaced, because the selection is carried
        // over by host rather than by row object.
        string? selected = _selectedCertificate?.Certificate.Host;
        _certificatesKept = certificates;
        // Each kept certificate becomes a row through ClientCertificateRow.Kept, in the order the
        // settings list them.
        _certificates = certificates.Select(ClientCertificateRow.Kept).ToList();
        // A fresh, empty list: whatever had been forgotten is either already applied or dropped
        // with the old draft.
        _forgotten = new List<string>();
        // Reselects the row with the same host. If that host is gone, Find gives null and nothing
        // stays selected.
        _selectedCertificate = selected is null
            ? null
            : _certificates.Find(row => row.Certificate.Host == selected);
        LayOutTheCertificates();
    }

    /// <summary>
    /// Rebuilds the certificate table's rows from the current list, in list order.
    /// </summary>
    private void LayOutTheCertificates()
        => _certificateRows = TableRows<ClientCertificateRow>.Of(_certificates, KeyOf);

    private void LayOutTheAuthorities()
        => _authorityRows = TableRows<CertificateAuthorityRow>.Of(_authorities, KeyOf);

    /// <summary>
    /// Keys for the two tables: a client certificate by its host, an authority by its row's own
    /// Key.
    /// </summary>
    private static string KeyOf(ClientCertificateRow row) => row.Certificate.Host;

    private static string KeyOf(CertificateAuthorityRow row) => row.Key;

    // The label of the certificate's kind, for the list.
    private string FormatOf(HostClientCertificate certificate) => certificate.Identity.Kind == ClientIdentityKind.UnencryptedPem
        ? Text["SettingsPages_Certificates_Pem"]
        : Text["SettingsPages_Certificates_Pkcs12"];

    // The file the certificate's material comes from, whichever path it has.
    private static string FileOf(HostClientCertificate certificate) => certificate.Identity.KeystoreFile
        ?? certificate.Identity.CertificateFile
        ?? string.Empty;

    private void SelectCertificate(ClientCertificateRow row) => _selectedCertificate = row;

    /// <summary>
    /// A new certificate: no row and no index, so KeepCertificateAsync appends what the editor
    /// returns.
    /// </summary>
    private void AddCertificate() => _editing = (null, null);

    // Edits the certificate in place, so the list keeps its order.
    private void EditCertificate(ClientCertificateRow row)
    {
        // A row that is not in the list gives -1 and opens no editor.
        int index = _certificates.IndexOf(row);
        if (index >= 0)
        {
            _editing = (row, index);
        }
    }

    private void EditTheSelectedCertificate()
    {
        if (SelectedCertificate is { } row)
        {
            EditCertificate(row);
        }
    }

    // Takes the selected certificate out of the list. One kept from the file
    // is remembered as forgotten, so its stored password goes on apply.
    private Task RemoveTheSelectedCertificateAsync()
    {
        ClientCertificateRow? row = SelectedCertificate;
        if (row is null)
        {
            return Task.CompletedTask;
        }

        // A row without KeptUnder adds nothing to _forgotten: there is no stored password under it
        // to remove.
        string? keptUnder = row.KeptUnder;
        if (keptUnder is not null)
        {
            _forgotten.Add(keptUnder);
        }

        // Removed from the list and the selection cleared, so Edit and Remove are disabled on the
        // next render.
        _certificates.Remove(row);
        _selectedCertificate = null;
        LayOutTheCertificates();
        // Reviewed after the removal, so the Certificates page reports the change.
        return ReviewAsync();
    }

    // The editor's Save: the certificate becomes the list's, and the pending
    // change is asked of the handlers at once.
    private Task KeepCertificateAsync(ClientCertificateRow row)
    {
        // With an index, the row replaces the one the editor was opened on and keeps its place;
        // with none, it goes to the end.
        if (_editing is { Index: { } index })
        {
            _certificates[index] = row;
        }
        else
        {
            _certificates.Add(row);
        }

        // The saved row becomes the selection, and clearing _editing takes the editor out of the
        // render tree.
        _selectedCertificate = row;
        _editing = null;
        LayOutTheCertificates();
        return ReviewAsync();
    }

    // Keeps the certificates' passwords first, then saves the section as read
    // afresh, with the draft's certificates and authorities.
    private async Task ApplyCertificatesAsync(CancellationToken cancellationToken)
    {
        // Passwords go first. Each row gives its password entry, and the forgotten hosts are named
        // so their stored passwords are removed. If this throws, the section is not saved.
        await Dispatcher.SendAsync(new KeepClientCertificatePasswords(
            _certificates.Select(row => row.ToPassword()).ToList(),
            _forgotten.ToArray()), cancellationToken);
        // Read afresh, so proxy and other network values on disk stay as they are; only the
        // certificates and authorities are replaced.
        NetworkSettings section = await Dispatcher.QueryAsync(new GetDesktopSettingsSection<NetworkSettings>(), cancellationToken);
        NetworkSettings chosen = section with
        {
            ClientCertificates = _certificates.Select(row => row.Certificate).ToList(),
            Authorities = AuthoritiesChosen
        };
        await Dispatcher.SendAsync(new SaveDesktopSettingsSection<NetworkSettings>(chosen), cancellationToken);
        // Only these two fields of _networkKept change, so a pending Network page edit is still
        // compared with the network values it started from.
        _networkKept = _networkKept with
        {
            ClientCertificates = chosen.ClientCertificates,
            Authorities = chosen.Authorities
        };
        // Rebuilds the rows from what was saved and clears the forgotten hosts, whose passwords
        // were handled above.
        KeepTheCertificates(chosen.ClientCertificates);
        // Already normalized, since it came from AuthoritiesChosen. The rows in _authorities are
        // not read again, since they already match these files.
        _authoritiesKept = chosen.Authorities;
        _authorityRefused = null;
        await ReviewAsync();
    }

    // Takes the kept authorities for the draft, asking the resolver to read
    // each file.
    private async Task KeepTheAuthoritiesAsync(ConnectionTls authorities)
    {
        // Normalized as AuthoritiesChosen is: the only-these flag stands only with at least one
        // file, so the kept choice and the draft agree on it from the start.
        _authoritiesKept = authorities with
        {
            OnlyCustomAuthorities = authorities.OnlyCustomAuthorities && authorities.CaFiles.Count > 0
        };
        // The files are taken as stored, while the checkbox takes the normalized flag.
        _authorityFiles = authorities.CaFiles.ToList();
        _onlyTheseAuthorities = _authoritiesKept.OnlyCustomAuthorities;
        // The rows are cleared and laid out before any file is read, so the table shows no rows
        // from an earlier choice while the resolver works.
        _authorities = new List<CertificateAuthorityRow>();
        LayOutTheAuthorities();
        if (CertificatesUnavailable is not null || _authorityFiles.Count == 0)
        {
            // The demo reads nothing, and without a file there is nothing to read.
            return;
        }

        // One query for all the files. Rows for files that could not be read come back too, and
        // the table shows why for each of them.
        IReadOnlyList<CertificateAuthorityRow> rows = await Dispatcher.QueryAsync(new ReadAuthorityRows(_authorityFiles.ToArray()));
        _authorities = rows.ToList();
        LayOutTheAuthorities();
    }

    private void SelectAuthority(CertificateAuthorityRow row) => _selectedAuthority = row;

    // Resolves a file the user points at and adds it as an authority —
    // unless its file is already there, which selects what is there already.
    private async Task AddAuthorityAsync()
    {
        // Cleared first, so an earlier refusal does not stay over a new pick, even one that is
        // cancelled.
        _authorityRefused = null;
        // Offers the certificate extensions as one kind and any file as another. A null answer
        // means the picker closed without a choice.
        string? file = await Dispatcher.QueryAsync(new PickFileToOpen(new[]
        {
            new FileKind(Text["SettingsPages_Authorities_FileKind"], new[] { ".pem", ".crt", ".cer" }),
            FileKind.Any
        }));
        if (file is null)
        {
            return;
        }

        // Matched by the exact path string. An already listed file is only selected, and no review
        // starts because the draft is unchanged.
        CertificateAuthorityRow? existing = _authorities.Find(row => row.File == file);
        if (existing is not null)
        {
            _selectedAuthority = existing;
            return;
        }

        // A file that will not be used comes back as one row that says why.
        IReadOnlyList<CertificateAuthorityRow> rows = await Dispatcher.QueryAsync(new ReadAuthorityRows(new[] { file }));
        // List pattern: exactly one row, and that row has a refusal. Then the file is not added
        // and the banner names it. A file that gives several rows is added with all of them,
        // refused rows included.
        if (rows is [{ Refusal: { } refusal }])
        {
            _authorityRefused = RefusedOf(refusal, file);
            return;
        }

        // The file and every row it gave join the draft. The first row is selected, or nothing
        // when the resolver returned no rows.
        _authorityFiles.Add(file);
        _authorities.AddRange(rows);
        LayOutTheAuthorities();
        _selectedAuthority = rows.Count > 0 ? rows[0] : null;
        await ReviewAsync();
    }

    // Takes the selected authority's file out of the choice.
    private Task RemoveTheSelectedAuthorityAsync()
    {
        CertificateAuthorityRow? selected = SelectedAuthority;
        if (selected is null)
        {
            return Task.CompletedTask;
        }

        // List.Remove takes out the first matching path; RemoveAll drops every row that file
        // produced.
        _authorityFiles.Remove(selected.File);
        _authorities.RemoveAll(row => row.File == selected.File);
        _selectedAuthority = null;
        LayOutTheAuthorities();
        // With no file left the checkbox is disabled, so its value is reset here as well.
        if (_authorityFiles.Count == 0)
        {
            _onlyTheseAuthorities = false;
        }

        return ReviewAsync();
    }

    /// <summary>
    /// Only the draft flag changes; while no file is listed, AuthoritiesChosen sends false whatever
    /// this is.
    /// </summary>
    private Task OnlyTheseAuthoritiesAsync(bool only)
    {
        _onlyTheseAuthorities = only;
        return ReviewAsync();
    }

    // The pages' content: one group per concern, the inputs disabled while the
    // scaffold is busy.
    private RenderFragment GeneralPage(bool busy) => builder =>
    {
        // Without a command path, the page shows only the unavailable hint. With one, it shows the
        // path and the install button, then an installed, failed or administrator block according
        // to the current state.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "general-settings");
        builder.OpenComponent<DialogGroup>(2);
        builder.AddComponentParameter(3, nameof(DialogGroup.Title), Text["SettingsPages_CommandLine"].Value);
        builder.AddAttribute(4, nameof(DialogGroup.ChildContent), (RenderFragment)(groupBuilder =>
        {
            groupBuilder.OpenElement(0, "div");
            groupBuilder.AddAttribute(1, "class", "command-line");
            if (_commandLine.CommandPath is { } path)
            {
                groupBuilder.OpenElement(2, "div");
                groupBuilder.AddAttribute(3, "class", "command-line-path");
                groupBuilder.OpenComponent<CodeSample>(4);
                groupBuilder.AddComponentParameter(5, "data-field", "command-path");
                groupBuilder.AddComponentParameter(6, "aria-label", Text["SettingsPages_CommandLine_Path"].Value);
                groupBuilder.AddAttribute(7, nameof(CodeSample.ChildContent), (RenderFragment)(content => content.AddContent(0, path)));
                groupBuilder.CloseComponent();
                // Literal whitespace between the path and its link; it carries no content.
                groupBuilder.AddMarkupContent(8, "\r\n                            ");
                groupBuilder.OpenComponent<Link>(9);
                groupBuilder.AddComponentParameter(10, "data-action", "copy-path");
                groupBuilder.AddComponentParameter(11, nameof(Link.Label), Text["SettingsPages_CommandLine_CopyPath"].Value);
                groupBuilder.AddComponentParameter(12, nameof(Link.OnClick), EventCallback.Factory.Create(this, CopyThePathAsync));
                groupBuilder.CloseComponent();
                groupBuilder.CloseElement();
                groupBuilder.AddMarkupContent(13, "\r\n                        ");
                groupBuilder.OpenElement(14, "div");
                groupBuilder.AddAttribute(15, "class", "command-line-install");
                // data-state carries InstallationState: installed, needs-administrator or failed,
                // or null otherwise.
                groupBuilder.AddAttribute(16, "data-state", InstallationState);
                groupBuilder.OpenComponent<Button>(17);
                groupBuilder.AddComponentParameter(18, "data-action", "install-command");
                groupBuilder.AddComponentParameter(19, nameof(Button.Label), Text["SettingsPages_CommandLine_Install"].Value);
                groupBuilder.AddComponentParameter(20, nameof(Button.Busy), _installing);
                groupBuilder.AddComponentParameter(21, nameof(Button.Disabled), _installing);
                groupBuilder.AddComponentParameter(22, nameof(Button.OnClick), EventCallback.Factory.Create(this, InstallTheCommandAsync));
                groupBuilder.CloseComponent();
                // Installed is checked before the failed outcome, in the same order
                // InstallationState uses, so an installed command never shows the failure hint.
                if (_commandLine.Installed)
                {
                    groupBuilder.OpenElement(23, "span");
                    groupBuilder.AddAttribute(24, "class", "command-line-installed");
                    groupBuilder.OpenComponent<Hint>(25);
                    groupBuilder.AddComponentParameter(26, nameof(Hint.Status), HintStatus.None);
                    groupBuilder.AddComponentParameter(27, nameof(Hint.Text), Text["SettingsPages_CommandLine_Installed"].Value);
                    groupBuilder.CloseComponent();
                    groupBuilder.CloseElement();
                }
                else if (_installation is { Outcome: CommandLineInstallOutcome.Failed })
                {
                    groupBuilder.OpenElement(28, "span");
                    groupBuilder.AddAttribute(29, "class", "command-line-failed");
                    groupBuilder.OpenComponent<Hint>(30);
                    groupBuilder.AddComponentParameter(31, nameof(Hint.Status), HintStatus.Error);
                    groupBuilder.AddComponentParameter(32, nameof(Hint.Text), Text["SettingsPages_CommandLine_Failed"].Value);
                    groupBuilder.CloseComponent();
                    groupBuilder.CloseElement();
                }

                // The install div closes before the administrator block, so that block sits below
                // the button row, not inside it.
                groupBuilder.CloseElement();
                // The install needs an administrator: the command to run
                // elevated, ready to copy.
                if (_installation is { Outcome: CommandLineInstallOutcome.NeedsAdministrator
                    , Command: { } command })
                {
                    groupBuilder.OpenElement(33, "div");
                    groupBuilder.AddAttribute(34, "class", "command-line-administrator");
                    groupBuilder.OpenComponent<Hint>(35);
                    groupBuilder.AddComponentParameter(36, "data-message", "SettingsPages_CommandLine_Administrator");
                    groupBuilder.AddComponentParameter(37, nameof(Hint.Status), HintStatus.Warning);
                    groupBuilder.AddComponentParameter(38, nameof(Hint.Text), Text["SettingsPages_CommandLine_Administrator"].Value);
                    groupBuilder.CloseComponent();
                    groupBuilder.AddMarkupContent(39, "\r\n                                ");
                    groupBuilder.OpenElement(40, "div");
                    groupBuilder.AddAttribute(41, "class", "command-line-path");
                    groupBuilder.OpenComponent<CodeSample>(42);
                    groupBuilder.AddComponentParameter(43, "data-field", "administrator-command");
                    groupBuilder.AddComponentParameter(44, "aria-label", Text["SettingsPages_CommandLine_AdministratorCommand"].Value);
                    groupBuilder.AddAttribute(45, nameof(CodeSample.ChildContent), (RenderFragment)(content => content.AddContent(0, command)));
                    groupBuilder.CloseComponent();
                    groupBuilder.AddMarkupContent(46, "\r\n                                    ");
                    groupBuilder.OpenComponent<Link>(47);
                    groupBuilder.AddComponentParameter(48, "data-action", "copy-command");
                    groupBuilder.AddComponentParameter(49, nameof(Link.Label), Text["SettingsPages_CommandLine_CopyCommand"].Value);
                    // The lambda captures the command matched above, so the text copied is the one
                    // shown.
                    groupBuilder.AddComponentParameter(50, nameof(Link.OnClick), EventCallback.Factory.Create(this, () => CopyTheCommandAsync(command)));
                    groupBuilder.CloseComponent();
                    groupBuilder.CloseElement();
                    groupBuilder.CloseElement();
                }
            }
            else
            {
                groupBuilder.OpenComponent<Hint>(51);
                groupBuilder.AddComponentParameter(52, "data-message", "SettingsPages_CommandLine_Unavailable");
                groupBuilder.AddComponentParameter(53, nameof(Hint.Text), Text["SettingsPages_CommandLine_Unavailable"].Value);
                groupBuilder.CloseComponent();
            }

            groupBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };

    private RenderFragment NetworkPage(bool busy) => builder =>
    {
        // The certificate checkbox comes first, then three groups: proxy, redirects and responses.
        // Every input takes its value from the draft, and every change goes through a setter that
        // replaces the draft and reviews it.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "network-settings");
        builder.OpenComponent<Checkbox>(2);
        builder.AddComponentParameter(3, "data-field", "validate-certificates");
        builder.AddComponentParameter(4, "data-hint", "SettingsPages_Network_ValidateCertificates_Hint");
        builder.AddComponentParameter(5, nameof(Checkbox.Label), Text["SettingsPages_Network_ValidateCertificates"].Value);
        builder.AddComponentParameter(6, nameof(Checkbox.Hint), Text["SettingsPages_Network_ValidateCertificates_Hint"].Value);
        // Bound to the draft, not to the kept settings, so a re-render after a review shows the
        // edit.
        builder.AddComponentParameter(7, nameof(Checkbox.Checked), _network.ValidateCertificates);
        builder.AddComponentParameter(8, nameof(Checkbox.CheckedChanged),
            EventCallback.Factory.Create<bool>(this, ValidateCertificatesAsync));
        builder.AddComponentParameter(9, nameof(Checkbox.Disabled), busy);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n            ");
        builder.OpenComponent<DialogGroup>(11);
        builder.AddComponentParameter(12, nameof(DialogGroup.Title), Text["SettingsPages_Network_Proxy"].Value);
        builder.AddAttribute(13, nameof(DialogGroup.ChildContent), (RenderFragment)(proxyBuilder =>
        {
            proxyBuilder.OpenElement(0, "div");
            proxyBuilder.AddAttribute(1, "class", "network-options");
            // The loop reuses the same sequence numbers in each pass, which Blazor accepts for
            // repeated content; the buttons follow ProxyModes' order.
            foreach (ProxyMode mode in ProxyModes)
            {
                proxyBuilder.OpenComponent<RadioButton>(2);
                proxyBuilder.AddComponentParameter(3, "data-field", "proxy-mode");
                proxyBuilder.AddComponentParameter(4, nameof(RadioButton.Value), ProxyValue(mode));
                proxyBuilder.AddComponentParameter(5, nameof(RadioButton.Label), ProxyLabel(mode));
                proxyBuilder.AddComponentParameter(6, nameof(RadioButton.Name), _proxyName);
                proxyBuilder.AddComponentParameter(7, nameof(RadioButton.Checked), _network.Mode == mode);
                proxyBuilder.AddComponentParameter(8, nameof(RadioButton.Disabled), busy);
                // The foreach variable is new in each pass, so each button's lambda chooses its
                // own mode.
                proxyBuilder.AddComponentParameter(9, nameof(RadioButton.OnSelect),
                    EventCallback.Factory.Create(this, () => ChooseProxyAsync(mode)));
                proxyBuilder.CloseComponent();
            }

            proxyBuilder.CloseElement();
            // The address, user, password and bypass fields exist only in Manual mode. Choosing
            // another mode removes them but keeps their values in the draft.
            if (_network.Mode == ProxyMode.Manual)
            {
                proxyBuilder.OpenElement(10, "div");
                proxyBuilder.AddAttribute(11, "class", "network-proxy-fields");
                proxyBuilder.OpenComponent<FieldGroup>(12);
                proxyBuilder.AddComponentParameter(13, nameof(FieldGroup.LabelWidth), "var(--space-settings-label)");
                proxyBuilder.AddAttribute(14, nameof(FieldGroup.ChildContent), (RenderFragment)(fieldBuilder =>
                {
                    fieldBuilder.OpenElement(0, "div");
                    fieldBuilder.AddAttribute(1, "class", "network-rows");
                    fieldBuilder.OpenComponent<LabelledInput>(2);
                    fieldBuilder.AddComponentParameter(3, nameof(LabelledInput.Label), Text["SettingsPages_Network_Address"].Value);
                    // The label points at the TextField's Id below; both use the same suffix on
                    // _proxyName.
                    fieldBuilder.AddComponentParameter(4, nameof(LabelledInput.For), _proxyName + "-address");
                    fieldBuilder.AddAttribute(5, nameof(LabelledInput.ChildContent), (RenderFragment)(labelBuilder =>
                    {
                        labelBuilder.OpenComponent<TextField>(0);
                        labelBuilder.AddComponentParameter(1, "data-field", "proxy-address");
                        // data-refusal holds the refusal's message key, or null when the latest
                        // review accepts the address.
                        labelBuilder.AddComponentParameter(2, "data-refusal", AddressRefusal?.Key);
                        labelBuilder.AddComponentParameter(3, nameof(TextField.Id), _proxyName + "-address");
                        labelBuilder.AddComponentParameter(4, nameof(TextField.Label), Text["SettingsPages_Network_Address"].Value);
                        labelBuilder.AddComponentParameter(5, nameof(TextField.Value), _network.Address);
                        labelBuilder.AddComponentParameter(6, nameof(TextField.ValueChanged),
                            EventCallback.Factory.Create<string>(this, AddressAsync));
                        labelBuilder.AddComponentParameter(7, nameof(TextField.Placeholder), Text["SettingsPages_Network_Address_Placeholder"].Value);
                        labelBuilder.AddComponentParameter(8, nameof(TextField.Error), AddressError);
                        // An address, not words: no spellcheck.
                        labelBuilder.AddComponentParameter(9, nameof(TextField.Spellcheck), false);
                        labelBuilder.AddComponentParameter(10, nameof(TextField.Disabled), busy);
                        labelBuilder.CloseComponent();
                    }));
                    fieldBuilder.CloseComponent();
                    fieldBuilder.AddMarkupContent(12, "\r\n                                ");
                    fieldBuilder.OpenComponent<LabelledInput>(13);
                    fieldBuilder.AddComponentParameter(14, nameof(LabelledInput.Label), Text["SettingsPages_Network_User"].Value);
                    fieldBuilder.AddComponentParameter(15, nameof(LabelledInput.For), _proxyName + "-user");
                    fieldBuilder.AddAttribute(16, nameof(LabelledInput.ChildContent), (RenderFragment)(labelBuilder =>
                    {
                        labelBuilder.OpenComponent<TextField>(0);
                        labelBuilder.AddComponentParameter(1, "data-field", "proxy-user");
                        labelBuilder.AddComponentParameter(2, nameof(TextField.Id), _proxyName + "-user");
                        labelBuilder.AddComponentParameter(3, nameof(TextField.Label), Text["SettingsPages_Network_User"].Value);
                        labelBuilder.AddComponentParameter(4, nameof(TextField.Value), _network.User);
                        labelBuilder.AddComponentParameter(5, nameof(TextField.ValueChanged),
                            EventCallback.Factory.Create<string>(this, UserAsync));
                        // A login is a name: no completions, no proofing.
                        labelBuilder.AddComponentParameter(6, nameof(TextField.Autocomplete), "off");
                        labelBuilder.AddComponentParameter(7, nameof(TextField.Spellcheck), false);
                        labelBuilder.AddComponentParameter(8, nameof(TextField.Disabled), busy);
                        labelBuilder.CloseComponent();
                    }));
                    fieldBuilder.CloseComponent();
                    fieldBuilder.AddMarkupContent(17, "\r\n                                ");
                    fieldBuilder.OpenComponent<LabelledInput>(18);
                    fieldBuilder.AddComponentParameter(19, nameof(LabelledInput.Label), Text["SettingsPages_Network_Password"].Value);
                    fieldBuilder.AddComponentParameter(20, nameof(LabelledInput.For), _proxyName + "-password");
                    fieldBuilder.AddAttribute(21, nameof(LabelledInput.ChildContent), (RenderFragment)(labelBuilder =>
                    {
                        labelBuilder.OpenComponent<TextField>(0);
                        labelBuilder.AddComponentParameter(1, "data-field", "proxy-password");
                        // The hint appears only while a password is stored. Leaving the field
                        // empty with a user set keeps that password on apply.
                        labelBuilder.AddComponentParameter(2, "data-hint", PasswordHint);
                        labelBuilder.AddComponentParameter(3, nameof(TextField.Id), _proxyName + "-password");
                        labelBuilder.AddComponentParameter(4, nameof(TextField.Label), Text["SettingsPages_Network_Password"].Value);
                        labelBuilder.AddComponentParameter(5, nameof(TextField.Type), TextFieldType.Password);
                        labelBuilder.AddComponentParameter(6, nameof(TextField.Value), _network.Password);
                        labelBuilder.AddComponentParameter(7, nameof(TextField.ValueChanged),
                            EventCallback.Factory.Create<string>(this, PasswordAsync));
                        labelBuilder.AddComponentParameter(8, nameof(TextField.Hint), PasswordHint is { } pending
                            ? Text[pending].Value
                            : null);
                        labelBuilder.AddComponentParameter(9, nameof(TextField.Autocomplete), "new-password");
                        // Disabled without a user, since ApplyNetworkAsync stores a password only
                        // when a user is set.
                        labelBuilder.AddComponentParameter(10, nameof(TextField.Disabled), busy || _network.User.Length == 0);
                        labelBuilder.CloseComponent();
                    }));
                    fieldBuilder.CloseComponent();
                    fieldBuilder.AddMarkupContent(22, "\r\n                                ");
                    fieldBuilder.OpenComponent<LabelledInput>(23);
                    fieldBuilder.AddComponentParameter(24, nameof(LabelledInput.Label), Text["SettingsPages_Network_Bypass"].Value);
                    fieldBuilder.AddComponentParameter(25, nameof(LabelledInput.For), _proxyName + "-bypass");
                    fieldBuilder.AddAttribute(26, nameof(LabelledInput.ChildContent), (RenderFragment)(labelBuilder =>
                    {
                        labelBuilder.OpenComponent<TextField>(0);
                        labelBuilder.AddComponentParameter(1, "data-field", "proxy-bypass");
                        labelBuilder.AddComponentParameter(2, nameof(TextField.Id), _proxyName + "-bypass");
                        labelBuilder.AddComponentParameter(3, nameof(TextField.Label), Text["SettingsPages_Network_Bypass"].Value);
                        labelBuilder.AddComponentParameter(4, nameof(TextField.Value), _network.Bypass);
                        labelBuilder.AddComponentParameter(5, nameof(TextField.ValueChanged),
                            EventCallback.Factory.Create<string>(this, BypassAsync));
                        labelBuilder.AddComponentParameter(6, nameof(TextField.Hint), Text["SettingsPages_Network_Bypass_Hint"].Value);
                        // A list of hosts: no proofing.
                        labelBuilder.AddComponentParameter(7, nameof(TextField.Spellcheck), false);
                        labelBuilder.AddComponentParameter(8, nameof(TextField.Disabled), busy);
                        labelBuilder.CloseComponent();
                    }));
                    fieldBuilder.CloseComponent();
                    fieldBuilder.CloseElement();
                }));
                proxyBuilder.CloseComponent();
                proxyBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(14, "\r\n            ");
        builder.OpenComponent<DialogGroup>(15);
        builder.AddComponentParameter(16, nameof(DialogGroup.Title), Text["SettingsPages_Network_Redirects"].Value);
        builder.AddAttribute(17, nameof(DialogGroup.ChildContent), (RenderFragment)(redirectsBuilder =>
        {
            redirectsBuilder.OpenComponent<Checkbox>(0);
            redirectsBuilder.AddComponentParameter(1, "data-field", "follow-redirects");
            redirectsBuilder.AddComponentParameter(2, nameof(Checkbox.Label), Text["SettingsPages_Network_FollowRedirects"].Value);
            redirectsBuilder.AddComponentParameter(3, nameof(Checkbox.Checked), _network.FollowRedirects);
            redirectsBuilder.AddComponentParameter(4, nameof(Checkbox.CheckedChanged),
                EventCallback.Factory.Create<bool>(this, FollowRedirectsAsync));
            redirectsBuilder.AddComponentParameter(5, nameof(Checkbox.Disabled), busy);
            redirectsBuilder.CloseComponent();
            redirectsBuilder.AddMarkupContent(6, "\r\n                ");
            redirectsBuilder.OpenElement(7, "div");
            redirectsBuilder.AddAttribute(8, "class", "network-maximum");
            redirectsBuilder.OpenComponent<FieldGroup>(9);
            redirectsBuilder.AddComponentParameter(10, nameof(FieldGroup.LabelWidth), "var(--space-settings-label)");
            redirectsBuilder.AddAttribute(11, nameof(FieldGroup.ChildContent), (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<LabelledInput>(0);
                fieldBuilder.AddComponentParameter(1, nameof(LabelledInput.Label), Text["SettingsPages_Network_Maximum"].Value);
                fieldBuilder.AddComponentParameter(2, nameof(LabelledInput.For), _proxyName + "-maximum");
                fieldBuilder.AddAttribute(3, nameof(LabelledInput.ChildContent), (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.OpenComponent<TextField>(0);
                    labelBuilder.AddComponentParameter(1, "data-field", "maximum-redirects");
                    labelBuilder.AddComponentParameter(2, "data-refusal", MaximumRefusal?.Key);
                    labelBuilder.AddComponentParameter(3, nameof(TextField.Id), _proxyName + "-maximum");
                    labelBuilder.AddComponentParameter(4, nameof(TextField.Label), Text["SettingsPages_Network_Maximum"].Value);
                    labelBuilder.AddComponentParameter(5, nameof(TextField.Type), TextFieldType.Number);
                    labelBuilder.AddComponentParameter(6, nameof(TextField.Value), _network.Maximum);
                    labelBuilder.AddComponentParameter(7, nameof(TextField.ValueChanged),
                        EventCallback.Factory.Create<string>(this, MaximumAsync));
                    labelBuilder.AddComponentParameter(8, nameof(TextField.Error), MaximumError);
                    // Disabled while redirects are not followed; the draft keeps the typed maximum
                    // either way.
                    labelBuilder.AddComponentParameter(9, nameof(TextField.Disabled), busy || !_network.FollowRedirects);
                    labelBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            redirectsBuilder.CloseComponent();
            redirectsBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\r\n            ");
        builder.OpenComponent<DialogGroup>(19);
        builder.AddComponentParameter(20, nameof(DialogGroup.Title), Text["SettingsPages_Network_Responses"].Value);
        builder.AddAttribute(21, nameof(DialogGroup.ChildContent), (RenderFragment)(responsesBuilder =>
        {
            responsesBuilder.OpenElement(22, "div");
            responsesBuilder.AddAttribute(23, "class", "network-stored");
            responsesBuilder.OpenComponent<FieldGroup>(24);
            responsesBuilder.AddComponentParameter(25, nameof(FieldGroup.LabelWidth), "var(--space-settings-label)");
            responsesBuilder.AddAttribute(26, nameof(FieldGroup.ChildContent), (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<LabelledInput>(0);
                fieldBuilder.AddComponentParameter(1, nameof(LabelledInput.Label), Text["SettingsPages_Network_Stored"].Value);
                fieldBuilder.AddComponentParameter(2, nameof(LabelledInput.For), _proxyName + "-stored");
                fieldBuilder.AddAttribute(3, nameof(LabelledInput.ChildContent), (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.OpenComponent<TextField>(0);
                    labelBuilder.AddComponentParameter(1, "data-field", "stored-megabytes");
                    labelBuilder.AddComponentParameter(2, "data-hint", "SettingsPages_Network_Stored_Hint");
                    // The stored limit is checked regardless of the redirect setting; its refusal
                    // key is null when valid.
                    labelBuilder.AddComponentParameter(3, "data-refusal", StoredRefusal?.Key);
                    labelBuilder.AddComponentParameter(4, nameof(TextField.Id), _proxyName + "-stored");
                    labelBuilder.AddComponentParameter(5, nameof(TextField.Label), Text["SettingsPages_Network_Stored"].Value);
                    labelBuilder.AddComponentParameter(6, nameof(TextField.Type), TextFieldType.Number);
                    labelBuilder.AddComponentParameter(7, nameof(TextField.Value), _network.Stored);
                    labelBuilder.AddComponentParameter(8, nameof(TextField.ValueChanged),
                        EventCallback.Factory.Create<string>(this, StoredAsync));
                    labelBuilder.AddComponentParameter(9, nameof(TextField.Hint), Text["SettingsPages_Network_Stored_Hint"].Value);
                    labelBuilder.AddComponentParameter(10, nameof(TextField.Error), StoredError);
                    labelBuilder.AddComponentParameter(11, nameof(TextField.Disabled), busy);
                    labelBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            responsesBuilder.CloseComponent();
            responsesBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };

    private RenderFragment CertificatesPage(bool busy) => builder =>
    {
        // Two groups, client certificates then authorities, each a table with a toolbar. The demo
        // host disables adding, and its reason takes the place of each table's empty text.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "certificates-settings");
        builder.OpenComponent<DialogGroup>(2);
        builder.AddComponentParameter(3, nameof(DialogGroup.Title), Text["SettingsPages_Certificates_Clients"].Value);
        builder.AddAttribute(4, nameof(DialogGroup.ChildContent), (RenderFragment)(groupBuilder =>
        {
            groupBuilder.OpenElement(0, "div");
            groupBuilder.AddAttribute(1, "class", "client-certificates");
            // In the demo the page says why there is nothing, where the empty
            // list otherwise says it.
            groupBuilder.AddAttribute(2, "data-message", CertificatesUnavailableKey);
            groupBuilder.OpenComponent<DataTable<ClientCertificateRow>>(3);
            groupBuilder.AddComponentParameter(4, nameof(DataTable<ClientCertificateRow>.Columns), CertificateColumns);
            groupBuilder.AddComponentParameter(5, nameof(DataTable<ClientCertificateRow>.Rows), _certificateRows);
            groupBuilder.AddComponentParameter(6, nameof(DataTable<ClientCertificateRow>.Label), Text["SettingsPages_Certificates_Table"].Value);
            groupBuilder.AddComponentParameter(7, nameof(DataTable<ClientCertificateRow>.Selected), SelectedCertificate);
            groupBuilder.AddComponentParameter(8, nameof(DataTable<ClientCertificateRow>.SelectedChanged),
                EventCallback.Factory.Create<ClientCertificateRow>(this, SelectCertificate));
            // Opening a row edits it just as the Edit button does for the selection.
            groupBuilder.AddComponentParameter(9, nameof(DataTable<ClientCertificateRow>.OnOpen),
                EventCallback.Factory.Create<ClientCertificateRow>(this, (ClientCertificateRow row) => EditCertificate(row)));
            groupBuilder.AddComponentParameter(10, nameof(DataTable<ClientCertificateRow>.Empty), CertificatesUnavailable ?? Text["SettingsPages_Certificates_Empty"].Value);
            groupBuilder.AddAttribute(11, nameof(DataTable<ClientCertificateRow>.Toolbar), (RenderFragment)(commands =>
            {
                commands.OpenComponent<ToolbarButton>(0);
                commands.AddComponentParameter(1, "data-action", "add-certificate");
                commands.AddComponentParameter(2, nameof(ToolbarButton.Icon), "general/add");
                commands.AddComponentParameter(3, nameof(ToolbarButton.Label), Text["SettingsPages_Certificates_Add"].Value);
                // Add is disabled while busy or in the demo; Edit and Remove below need a selected
                // certificate.
                commands.AddComponentParameter(4, nameof(ToolbarButton.Disabled), busy || CertificatesUnavailable is not null);
                commands.AddComponentParameter(5, nameof(ToolbarButton.OnClick), EventCallback.Factory.Create(this, AddCertificate));
                commands.CloseComponent();
                commands.AddMarkupContent(6, "\r\n                            ");
                commands.OpenComponent<ToolbarButton>(7);
                commands.AddComponentParameter(8, "data-action", "edit-certificate");
                commands.AddComponentParameter(9, nameof(ToolbarButton.Icon), "general/edit");
                commands.AddComponentParameter(10, nameof(ToolbarButton.Label), Text["SettingsPages_Certificates_Edit"].Value);
                commands.AddComponentParameter(11, nameof(ToolbarButton.Disabled), busy || SelectedCertificate is null);
                commands.AddComponentParameter(12, nameof(ToolbarButton.OnClick), EventCallback.Factory.Create(this, EditTheSelectedCertificate));
                commands.CloseComponent();
                commands.AddMarkupContent(13, "\r\n                            ");
                commands.OpenComponent<ToolbarButton>(14);
                commands.AddComponentParameter(15, "data-action", "remove-certificate");
                commands.AddComponentParameter(16, nameof(ToolbarButton.Icon), "general/remove");
                commands.AddComponentParameter(17, nameof(ToolbarButton.Label), Text["SettingsPages_Certificates_Remove"].Value);
                commands.AddComponentParameter(18, nameof(ToolbarButton.Disabled), busy || SelectedCertificate is null);
                commands.AddComponentParameter(19, nameof(ToolbarButton.OnClick), EventCallback.Factory.Create(this, RemoveTheSelectedCertificateAsync));
                commands.CloseComponent();
            }));
            groupBuilder.AddAttribute(12, nameof(DataTable<ClientCertificateRow>.Row), (RenderFragment<ClientCertificateRow>)(context => cellsBuilder =>
            {
                cellsBuilder.OpenComponent<TableCell>(0);
                // Host, format and file cells. The host and file cells also set Title to the text
                // they show.
                cellsBuilder.AddComponentParameter(1, nameof(TableCell.Title), context.Certificate.Host);
                cellsBuilder.AddAttribute(2, nameof(TableCell.ChildContent), (RenderFragment)(host => host.AddContent(0, context.Certificate.Host)));
                cellsBuilder.CloseComponent();
                cellsBuilder.AddMarkupContent(3, "\r\n                            ");
                cellsBuilder.OpenComponent<TableCell>(4);
                // data-format carries the identity kind itself, while the cell shows the label
                // FormatOf gives.
                cellsBuilder.AddComponentParameter(5, "data-format", context.Certificate.Identity.Kind);
                cellsBuilder.AddAttribute(6, nameof(TableCell.ChildContent), (RenderFragment)(format => format.AddContent(0, FormatOf(context.Certificate))));
                cellsBuilder.CloseComponent();
                cellsBuilder.AddMarkupContent(7, "\r\n                            ");
                cellsBuilder.OpenComponent<TableCell>(8);
                cellsBuilder.AddComponentParameter(9, nameof(TableCell.Title), FileOf(context.Certificate));
                cellsBuilder.AddAttribute(10, nameof(TableCell.ChildContent), (RenderFragment)(file => file.AddContent(0, FileOf(context.Certificate))));
                cellsBuilder.CloseComponent();
            }));
            groupBuilder.CloseComponent();
            groupBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n            ");
        builder.OpenComponent<DialogGroup>(6);
        builder.AddComponentParameter(7, nameof(DialogGroup.Title), Text["SettingsPages_Authorities"].Value);
        builder.AddAttribute(8, nameof(DialogGroup.ChildContent), (RenderFragment)(groupBuilder =>
        {
            groupBuilder.OpenElement(0, "div");
            groupBuilder.AddAttribute(1, "class", "certificate-authorities");
            // In the demo the page says why there is nothing, where the empty
            // list otherwise says it.
            groupBuilder.AddAttribute(2, "data-message", CertificatesUnavailableKey);
            // A file the user pointed at that was not used, and why.
            if (_authorityRefused is { } refused)
            {
                // A warning banner inside the group. Closing it clears the refusal, and the
                // component renders again without it.
                groupBuilder.OpenComponent<Banner>(3);
                groupBuilder.AddComponentParameter(4, "data-message", refused.Key);
                groupBuilder.AddComponentParameter(5, nameof(Banner.Kind), BannerKind.Warning);
                groupBuilder.AddComponentParameter(6, nameof(Banner.Inline), true);
                groupBuilder.AddComponentParameter(7, nameof(Banner.Text), refused.In(Text));
                groupBuilder.AddComponentParameter(8, nameof(Banner.OnClose),
                    EventCallback.Factory.Create(this, () => _authorityRefused = null));
                groupBuilder.CloseComponent();
            }

            groupBuilder.OpenComponent<DataTable<CertificateAuthorityRow>>(9);
            groupBuilder.AddComponentParameter(10, nameof(DataTable<CertificateAuthorityRow>.Columns), AuthorityColumns);
            groupBuilder.AddComponentParameter(11, nameof(DataTable<CertificateAuthorityRow>.Rows), _authorityRows);
            groupBuilder.AddComponentParameter(12, nameof(DataTable<CertificateAuthorityRow>.Label), Text["SettingsPages_Authorities_Table"].Value);
            groupBuilder.AddComponentParameter(13, nameof(DataTable<CertificateAuthorityRow>.Selected), SelectedAuthority);
            groupBuilder.AddComponentParameter(14, nameof(DataTable<CertificateAuthorityRow>.SelectedChanged),
                EventCallback.Factory.Create<CertificateAuthorityRow>(this, SelectAuthority));
            // The demo's reason, when set, takes the place of the empty text here too.
            groupBuilder.AddComponentParameter(15, nameof(DataTable<CertificateAuthorityRow>.Empty), CertificatesUnavailable ?? Text["SettingsPages_Authorities_Empty"].Value);
            groupBuilder.AddAttribute(16, nameof(DataTable<CertificateAuthorityRow>.Toolbar), (RenderFragment)(commands =>
            {
                commands.OpenComponent<ToolbarButton>(0);
                commands.AddComponentParameter(1, "data-action", "add-authority");
                commands.AddComponentParameter(2, nameof(ToolbarButton.Icon), "general/add");
                commands.AddComponentParameter(3, nameof(ToolbarButton.Label), Text["SettingsPages_Authorities_Add"].Value);
                // Add is disabled while busy or in the demo; Remove below needs a selected
                // authority.
                commands.AddComponentParameter(4, nameof(ToolbarButton.Disabled), busy || CertificatesUnavailable is not null);
                commands.AddComponentParameter(5, nameof(ToolbarButton.OnClick),
                    EventCallback.Factory.Create(this, AddAuthorityAsync));
                commands.CloseComponent();
                commands.AddMarkupContent(6, "\r\n                            ");
                commands.OpenComponent<ToolbarButton>(7);
                commands.AddComponentParameter(8, "data-action", "remove-authority");
                commands.AddComponentParameter(9, nameof(ToolbarButton.Icon), "general/remove");
                commands.AddComponentParameter(10, nameof(ToolbarButton.Label), Text["SettingsPages_Authorities_Remove"].Value);
                commands.AddComponentParameter(11, nameof(ToolbarButton.Disabled), busy || SelectedAuthority is null);
                commands.AddComponentParameter(12, nameof(ToolbarButton.OnClick),
                    EventCallback.Factory.Create(this, RemoveTheSelectedAuthorityAsync));
                commands.CloseComponent();
            }));
            groupBuilder.AddAttribute(17, nameof(DataTable<CertificateAuthorityRow>.Row), (RenderFragment<CertificateAuthorityRow>)(context => cellsBuilder =>
            {
                // A row with an authority shows its subject and validity. A row without one shows
                // why its file was not read, followed by an empty cell, so the file still lands in
                // the third column.
                if (context.Authority is { } authority)
                {
                    cellsBuilder.OpenComponent<TableCell>(0);
                    cellsBuilder.AddComponentParameter(1, nameof(TableCell.Title), authority.Subject);
                    cellsBuilder.AddAttribute(2, nameof(TableCell.ChildContent), (RenderFragment)(subject =>
                        subject.AddContent(0, authority.Subject)));
                    cellsBuilder.CloseComponent();
                    cellsBuilder.AddMarkupContent(3, "\r\n                                ");
                    cellsBuilder.OpenComponent<TableCell>(4);
                    cellsBuilder.AddAttribute(5, nameof(TableCell.ChildContent), (RenderFragment)(validity =>
                    {
                        // The message, the data-day value and the warning icon all come from the
                        // same NotAfter, so they agree on expiry.
                        Said said = ValidityOf(authority);
                        validity.OpenElement(0, "span");
                        validity.AddAttribute(1, "class", "certificate-authority-validity");
                        validity.AddAttribute(2, "data-message", said.Key);
                        // The last day in invariant yyyy-MM-dd form, independent of the dialog's
                        // culture.
                        validity.AddAttribute(3, "data-day", DayOf(authority));
                        if (IsExpired(authority))
                        {
                            validity.OpenComponent<Icon>(4);
                            validity.AddComponentParameter(5, nameof(Icon.Name), "status/warning");
                            validity.AddComponentParameter(6, nameof(Icon.Label), Text["SettingsPages_Authorities_Expired"].Value);
                            validity.CloseComponent();
                        }

                        validity.OpenElement(7, "span");
                        validity.AddContent(8, said.In(Text));
                        validity.CloseElement();
                        validity.CloseElement();
                    }));
                    cellsBuilder.CloseComponent();
                }
                else
                {
                    cellsBuilder.OpenComponent<TableCell>(0);
                    cellsBuilder.AddAttribute(1, nameof(TableCell.ChildContent), (RenderFragment)(subject =>
                    {
                        subject.OpenElement(0, "span");
                        subject.AddAttribute(1, "class", "certificate-authority-validity");
                        // A null or unrecognized refusal falls back to the no-certificate message,
                        // per UnreadKeyOf.
                        subject.AddAttribute(2, "data-message", UnreadKeyOf(context.Refusal));
                        subject.OpenComponent<Icon>(3);
                        subject.AddComponentParameter(4, nameof(Icon.Name), "status/warning");
                        subject.AddComponentParameter(5, nameof(Icon.Label), Text["SettingsPages_Authorities_Unread"].Value);
                        subject.CloseComponent();
                        subject.AddMarkupContent(6, "\r\n                                        ");
                        subject.OpenElement(7, "span");
                        subject.AddContent(8, Text[UnreadKeyOf(context.Refusal)].Value);
                        subject.CloseElement();
                        subject.CloseElement();
                    }));
                    cellsBuilder.CloseComponent();
                    cellsBuilder.AddMarkupContent(3, "\r\n                                ");
                    // The empty cell keeps the row at three cells, matching AuthorityColumns.
                    cellsBuilder.OpenComponent<TableCell>(4);
                    cellsBuilder.CloseComponent();
                }

                // Shared by both branches: the path as both title and text.
                cellsBuilder.OpenComponent<TableCell>(6);
                cellsBuilder.AddComponentParameter(7, nameof(TableCell.Title), context.File);
                cellsBuilder.AddAttribute(8, nameof(TableCell.ChildContent), (RenderFragment)(file => file.AddContent(0, context.File)));
                cellsBuilder.CloseComponent();
            }));
            groupBuilder.CloseComponent();
            groupBuilder.AddMarkupContent(18, "\r\n                    ");
            groupBuilder.OpenComponent<Checkbox>(19);
            groupBuilder.AddComponentParameter(20, "data-field", "only-these-authorities");
            groupBuilder.AddComponentParameter(21, "data-hint", "SettingsPages_Authorities_OnlyThese_Hint");
            groupBuilder.AddComponentParameter(22, nameof(Checkbox.Label), Text["SettingsPages_Authorities_OnlyThese"].Value);
            groupBuilder.AddComponentParameter(23, nameof(Checkbox.Hint), Text["SettingsPages_Authorities_OnlyThese_Hint"].Value);
            groupBuilder.AddComponentParameter(24, nameof(Checkbox.Checked), _onlyTheseAuthorities);
            groupBuilder.AddComponentParameter(25, nameof(Checkbox.CheckedChanged),
                EventCallback.Factory.Create<bool>(this, OnlyTheseAuthoritiesAsync));
            // Disabled while no file is listed. RemoveTheSelectedAuthorityAsync also unchecks it
            // when the last file goes, so a hidden true never survives.
            groupBuilder.AddComponentParameter(26, nameof(Checkbox.Disabled), busy || _authorityFiles.Count == 0);
            groupBuilder.CloseComponent();
            groupBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    };

    // An authority expired as of the host's own clock.
    private bool IsExpired(TlsAuthority authority) => authority.NotAfter < Clock.GetUtcNow();

    // The last day the authority is valid, on the host's own clock.
    private DateTime LastDayOf(TlsAuthority authority) => TimeZoneInfo
        .ConvertTime(authority.NotAfter, Clock.LocalTimeZone).DateTime;

    // That day as an invariant date, whatever the dialog's culture.
    private string DayOf(TlsAuthority authority) => LastDayOf(authority).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    // Its validity, named whether it has run out or not.
    private Said ValidityOf(TlsAuthority authority) => new(IsExpired(authority)
        ? "SettingsPages_Authorities_ExpiredOn"
        : "SettingsPages_Authorities_ValidUntil", LastDayOf(authority));

    // The message key for a row whose file was not read.
    private static string UnreadKeyOf(TlsMaterialRefusal? refusal) => refusal switch
    {
        TlsMaterialRefusal.FileMissing => "SettingsPages_Authorities_Unread_FileMissing",
        TlsMaterialRefusal.FileUnreadable => "SettingsPages_Authorities_Unread_FileUnreadable",
        _ => "SettingsPages_Authorities_Unread_NoCertificate"
    };

    // Why the file the user picked will not be used.
    private static Said RefusedOf(TlsMaterialRefusal refusal, string file) => refusal switch
    {
        TlsMaterialRefusal.FileMissing => new Said("SettingsPages_Authorities_Refused_FileMissing", file),
        TlsMaterialRefusal.FileUnreadable => new Said("SettingsPages_Authorities_Refused_FileUnreadable", file),
        _ => new Said("SettingsPages_Authorities_Refused_NoCertificate", file)
    };
}
