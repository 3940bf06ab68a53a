using System.Globalization;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Requests;
using SylaZa.Ui.Components.Responses;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// Edits the credentials of a request, a folder or the collection: the kind first, then the plain
/// fields of that kind. Every change goes out whole through <see cref="AuthChanged"/>. OAuth 2.0 also shows the
/// token kept for the request and gets a new one by the client's own flow.
/// </summary>
public sealed partial class RequestAuthEditor : ComponentBase
{
    /// <summary>The credentials edited.</summary>
    [Parameter, EditorRequired] public required AuthDraft Auth { get; set; }

    /// <summary>Raised with the credentials as changed.</summary>
    [Parameter] public EventCallback<AuthDraft> AuthChanged { get; set; }

    /// <summary>The kinds offered; every kind when none are named.</summary>
    [Parameter] public IReadOnlySet<AuthType>? Offered { get; set; }

    /// <summary>Whether the credentials may be taken from the folder or collection above.</summary>
    [Parameter] public bool Inheritable { get; set; }

    /// <summary>What would be inherited, and where it was set.</summary>
    [Parameter] public InheritedAuthRow? Inherited { get; set; }

    /// <summary>Opens where the inherited credentials were set: a folder, or null for the collection.</summary>
    [Parameter] public EventCallback<Guid?> OnOpenInheritedOrigin { get; set; }

    /// <summary>Whether a header of the request writes over these credentials.</summary>
    [Parameter] public bool Overridden { get; set; }

    /// <summary>Whether the last save or send refused these credentials.</summary>
    [Parameter] public bool Refused { get; set; }

    /// <summary>The variables marked in the fields.</summary>
    [Parameter] public TextMarks? Marks { get; set; }

    /// <summary>The OAuth helpers of the request's collection, when it has one.</summary>
    [Parameter] public OAuthAssists? OAuth { get; set; }

    [Inject] private IStringLocalizer<RequestAuthEditor> Text { get; set; } = null!;

    [Inject] private IStringLocalizer<ResponsePanel> ResponseText { get; set; } = null!;

    [Inject] private IOAuthTokens Tokens { get; set; } = null!;

    [Inject] private OAuthTokenKeeper Keeper { get; set; } = null!;

    [Inject] private IExternalBrowser Browser { get; set; } = null!;

    /// <summary>The client's settings refused when a token was last asked for; a field's refusal goes once it is edited.</summary>
    private IReadOnlyList<OAuthFieldRefusal> _refused = [];

    private OAuthToken? _kept;

    private bool _getting;

    /// <summary>Why the last token asked for did not come.</summary>
    private string? _oauthSaid;

    private OAuthClientSettings Client => Auth.OAuth;

    /// <summary>Every kind in its stored order, Inherit left out where nothing is above.</summary>
    private IReadOnlyList<DropdownOption> TypeOptions =>
    [
        .. Enum.GetValues<AuthType>()
            .Where(type => (type != AuthType.Inherit || Inheritable) && (Offered is null || Offered.Contains(type) || type == Auth.Type))
            .Select(type => new DropdownOption { Value = type.ToString(), Label = TypeLabel(type) }),
    ];

    private IReadOnlyList<DropdownOption> LocationOptions =>
    [
        new DropdownOption { Value = nameof(ApiKeyLocation.Header), Label = Text["RequestAuthEditor_KeyInHeader"] },
        new DropdownOption { Value = nameof(ApiKeyLocation.Query), Label = Text["RequestAuthEditor_KeyInQuery"] },
    ];

    private IReadOnlyList<DropdownOption> AwsSourceOptions =>
    [
        .. Enum.GetValues<AwsCredentialSource>()
            .Select(source => new DropdownOption { Value = source.ToString(), Label = Text[$"RequestAuthEditor_AwsSource_{source}"] }),
    ];

    private IReadOnlyList<DropdownOption> FlowOptions =>
    [
        .. Enum.GetValues<OAuthFlow>()
            .Select(flow => new DropdownOption { Value = flow.ToString(), Label = Text[$"RequestAuthEditor_OAuthFlow_{flow}"] }),
    ];

    private IReadOnlyList<DropdownOption> PlacementOptions =>
    [
        .. Enum.GetValues<OAuthSecretPlacement>()
            .Select(placement => new DropdownOption { Value = placement.ToString(), Label = Text[$"RequestAuthEditor_OAuthSecretIn{placement}"] }),
    ];

    private IReadOnlyList<DropdownOption> RedirectHostOptions =>
    [
        new DropdownOption { Value = nameof(OAuthRedirectHost.Loopback), Label = "127.0.0.1" },
        new DropdownOption { Value = nameof(OAuthRedirectHost.Localhost), Label = "localhost" },
    ];

    private string TypeLabel(AuthType type) => Text[$"RequestAuthEditor_Type_{type}"];

    /// <summary>The extra parameters as a query, <c>name=value&amp;other=value</c>, read and written by the
    /// address's own rules.</summary>
    private string ParametersText => QueryString.Write(string.Empty, Client.ExtraParameters.Select(
        parameter => new KeyValueEntry { Name = parameter.Key, Value = parameter.Value, Enabled = true }))
        .TrimStart('?');

    private static Dictionary<string, string> ParametersOf(string text)
    {
        Dictionary<string, string> parameters = [];
        foreach (var parameter in QueryString.Read("?" + text))
        {
            parameters[parameter.Name] = parameter.Value;
        }
        return parameters;
    }

    /// <summary>What is said under a refused field.</summary>
    private string? RefusalOf(OAuthField field) => _refused.Any(refused => refused.Field == field)
        ? field switch
        {
            OAuthField.ClientId or OAuthField.Username => Text["RequestAuthEditor_OAuthRequired"],
            OAuthField.RedirectPort => Text["RequestAuthEditor_OAuthPortRefused"],
            OAuthField.RedirectPath => Text["RequestAuthEditor_OAuthPathRefused"],
            _ => Text["RequestAuthEditor_OAuthAddressRefused"],
        }
        : null;

    private string KeptSaying => _kept switch
    {
        null => Text["RequestAuthEditor_OAuthNoToken"],
        { ExpiresAt: { } expires } => Text["RequestAuthEditor_OAuthTokenUntil", expires.ToLocalTime().ToString("g", CultureInfo.CurrentCulture)],
        _ => Text["RequestAuthEditor_OAuthToken"],
    };

    /// <summary>Reads the token kept for the request each time the editor is drawn again, so a token a send
    /// renewed is the one shown.</summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Auth.Type == AuthType.OAuth2 && OAuth is { } oauth)
        {
            _kept = await KeptAsync(oauth);
        }
    }

    /// <summary>What the slot keeps; nothing when what is kept there is not a token.</summary>
    private async Task<OAuthToken?> KeptAsync(OAuthAssists oauth)
    {
        try
        {
            return await Keeper.KeptAsync(await oauth.Slot(CancellationToken.None), CancellationToken.None);
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Resolves the client (its secret read, its variables given), refuses a setting its flow cannot do without,
    /// then asks the identity provider for a token and keeps it where the send reads it.
    /// </summary>
    private async Task GetTokenAsync()
    {
        if (OAuth is not { } oauth)
        {
            return;
        }
        _getting = true;
        _oauthSaid = null;
        try
        {
            var client = await oauth.Resolve(Auth, CancellationToken.None);
            if (client.SecretRefused)
            {
                _oauthSaid = Text["RequestAuthEditor_SecretUnread"];
                return;
            }
            if (client.Variables is { } variables)
            {
                _oauthSaid = VariableRefusalWording.Of(ResponseText, variables);
                return;
            }
            if (!OAuthClientSettings.TryCreate(client.Settings, out var settings, out var problem))
            {
                _refused = [new OAuthFieldRefusal { Field = Enum.Parse<OAuthField>(problem!) }];
                return;
            }
            _refused = [];
            var outcome = await Tokens.RequestAsync(settings!, client.Secrets, Browser, CancellationToken.None);
            if (outcome.Token is { } token)
            {
                await Keeper.KeepAsync(await oauth.Slot(CancellationToken.None), token, CancellationToken.None);
                _kept = token;
            }
            else
            {
                _oauthSaid = FailureSaying(outcome.Failure!);
            }
        }
        finally
        {
            _getting = false;
        }
    }

    /// <summary>The identity provider's error and description, as it gave them, or that it could not be reached.</summary>
    private string FailureSaying(OAuthTokenFailure failure)
    {
        var said = string.Join(": ", new[] { failure.Error, failure.Description }.Where(part => !string.IsNullOrEmpty(part)));
        return failure.Refusal == OAuthRefusal.Refused
            ? Text["RequestAuthEditor_OAuthRefusedBy", said]
            : Text["RequestAuthEditor_OAuthUnreachable", said];
    }

    /// <summary>A change to the client; a refused field that is edited is no longer shown refused.</summary>
    private Task ChangeClientAsync(OAuthField? field, OAuthClientSettings client)
    {
        if (field is { } edited)
        {
            _refused = AuthOptions.Without(_refused, edited);
        }
        return ChangeAsync(Auth with { OAuth = client });
    }

    /// <summary>Another kind keeps the fields typed so far, so going back to a kind finds them again.</summary>
    private Task ChooseTypeAsync(string value) =>
        Enum.TryParse<AuthType>(value, out var type) && type != Auth.Type
            ? ChangeAsync(Auth with { Type = type })
            : Task.CompletedTask;

    private Task ChangeAsync(AuthDraft auth) => AuthChanged.InvokeAsync(auth);
}
