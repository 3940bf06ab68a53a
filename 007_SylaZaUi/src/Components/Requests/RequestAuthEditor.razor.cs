using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// Edits the credentials of a request, a folder or the collection: the kind first, then the plain
/// fields of that kind. Every change goes out whole through <see cref="AuthChanged"/>.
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

    private string TypeLabel(AuthType type) => Text[$"RequestAuthEditor_Type_{type}"];

    /// <summary>Another kind keeps the fields typed so far, so going back to a kind finds them again.</summary>
    private Task ChooseTypeAsync(string value) =>
        Enum.TryParse<AuthType>(value, out var type) && type != Auth.Type
            ? ChangeAsync(Auth with { Type = type })
            : Task.CompletedTask;

    private Task ChangeAsync(AuthDraft auth) => AuthChanged.InvokeAsync(auth);
}
