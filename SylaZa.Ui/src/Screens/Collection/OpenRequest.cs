using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Contracts.Sessions;
using SylaZa.Ui.Components.Requests;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Primitives.Inputs;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// One thing an editor is working on (an open request, or a scope's
/// settings) — the value the editor <em>screen</em> owns.
///
/// It holds three values that belong together —
/// <see cref="Saved"/> (what's on disk), <see cref="Draft"/> (what's in the
/// form), and the count of their <see cref="Changes"/> — so they can't drift
/// apart. <see cref="Kept"/> is what a session keeps of it.
/// Consequences:
/// · a save takes the edit count it saw; when edits came in since, the form
///   stays as it is and only the dirty bit is recomputed against the new
///   saved state (<see cref="IsWhatIsSaved"/>).
/// </summary>
public sealed record OpenRequest : IEditorTab, IEditorSessionTab
{
  public required Guid Id { get; init; }

  public required string Title { get; init; }

  /// <summary>
  /// What this tab is of. Anything but a <see cref="RenromexTabKind.Request"/> tab
  /// is settings: <see cref="Saved"/> and <see cref="Draft"/> stay a blank
  /// request and <see cref="Settings"/> is what gets edited.
  /// </summary>
  public RenromexTabKind Kind { get; init; }

  public CollectionSummary? Collection { get; init; }

  /// <summary>A tab's key is its id.</summary>
  public string Key => Id.ToString();

  /// <summary>Only a collection settings tab wears a glyph, the folder's.</summary>
  public string? Icon
  {
    get
    {
      return Kind == RenromexTabKind.Collection ? "nodes/folder" : null;
    }
  }

  /// <summary>
  /// Whether this tab is settings rather than a request.
  /// </summary>
  public bool IsSettings => Kind != RenromexTabKind.Request;

  /// <summary>The settings as last saved — the baseline of the settings' dirty bit.</summary>
  public ScopeSettingsDraft SavedSettings { get; init; } = ScopeSettingsDraft.None;

  /// <summary>The collection's settings as edited — empty for a request tab.</summary>
  public ScopeSettingsDraft Settings { get; init; } = ScopeSettingsDraft.None;

  /// <summary>
  /// The request as last saved.
  /// </summary>
  public required RequestDraft Saved { get; init; }

  /// <summary>
  /// The form's contents. <see cref="Saved"/> <b>is</b> the clean-state
  /// baseline for the dirty bit — <see cref="Draft"/> equal to
  /// <see cref="Saved"/> again after a revert is clean.
  /// </summary>
  public required RequestDraft Draft { get; init; }

  public IReadOnlyList<InheritedHeaderRow> Inherited { get; init; } = [];

  public InheritedAuthRow? InheritedAuth { get; init; }

  public ScopeSectionAsk? SectionAsked { get; init; }

  public bool Sending { get; init; }

  /// <summary>The progress of this tab&apos;s in-flight send.</summary>
  public ObservedState<TransferProgress> Progress { get; init; } = new();

  public TextMarks? Marks { get; init; }

  /// <summary>How many edits this tab has taken. A save names the count it saw.</summary>
  public int Changes { get; init; }

  public SendAnswer? Answer { get; init; }

  public int AssertionsSent { get; init; }

  public DateTimeOffset? ReceivedAt { get; init; }

  public ShownFromHistory? FromHistory { get; init; }

  public bool? Preview { get; init; }

  public bool OfHistory { get; init; }

  public AddressRefusal? Refusal { get; init; }

  public bool AuthRefused { get; init; }

  public bool SpecificationChanged { get; init; }

  public bool Modified { get; init; }

  public OpenRequest Edited(RequestDraft draft)
  {
    // Handing back the current draft instance is no edit: Changes stays put.
    if (ReferenceEquals(draft, Draft)) return this;
    return this with { Draft = draft, Changes = Changes + 1, Modified = !IsWhatIsSaved(draft, Saved) };
  }

  /// <summary>
  /// Whether the one difference from <paramref name="before"/> is a new body of
  /// the same type (the edit count and the dirty bit aside).
  /// </summary>
  internal bool OnlyTheBodyChangedSince(OpenRequest before)
  {
    ArgumentNullException.ThrowIfNull(before);

    RequestDraft was = before.Draft;
    RequestDraft now = Draft;

    // The body must be a new instance of the same body type. Every other part of the draft must be
    // the very same instance, and the method must be equal.
    bool onlyTheBody = !ReferenceEquals(was.Body, now.Body)
      && was.Body.Type == now.Body.Type
      && was.Method == now.Method
      && ReferenceEquals(was.Url, now.Url)
      && ReferenceEquals(was.Parameters, now.Parameters)
      && ReferenceEquals(was.PathValues, now.PathValues)
      && ReferenceEquals(was.Headers, now.Headers)
      && ReferenceEquals(was.Auth, now.Auth)
      && ReferenceEquals(was.Assertions, now.Assertions)
      && ReferenceEquals(was.Extractions, now.Extractions)
      && ReferenceEquals(was.BodySchema, now.BodySchema)
      && ReferenceEquals(was.PreRequestScript, now.PreRequestScript)
      && ReferenceEquals(was.TestScript, now.TestScript);
    if (!onlyTheBody) return false;

    // Draft, Changes and Modified are left out here, since an edit to the body always moves them.
    return Id == before.Id
      && Kind == before.Kind
      && ReferenceEquals(Title, before.Title)
      && ReferenceEquals(Collection, before.Collection)
      && ReferenceEquals(SavedSettings, before.SavedSettings)
      && ReferenceEquals(Settings, before.Settings)
      && ReferenceEquals(Saved, before.Saved)
      && ReferenceEquals(Inherited, before.Inherited)
      && ReferenceEquals(InheritedAuth, before.InheritedAuth)
      && ReferenceEquals(SectionAsked, before.SectionAsked)
      && Sending == before.Sending
      && ReferenceEquals(Progress, before.Progress)
      && ReferenceEquals(Marks, before.Marks)
      && ReferenceEquals(Answer, before.Answer)
      && AssertionsSent == before.AssertionsSent
      && ReceivedAt == before.ReceivedAt
      && ReferenceEquals(FromHistory, before.FromHistory)
      && Preview == before.Preview
      && OfHistory == before.OfHistory
      && Refusal == before.Refusal
      && AuthRefused == before.AuthRefused
      && SpecificationChanged == before.SpecificationChanged;
  }

  public OpenRequest EditedSettings(ScopeSettingsDraft settings)
  {
    if (ReferenceEquals(settings, Settings)) return this;
    // Settings use plain value equality for the dirty bit, unlike the request's instance-based
    // text check.
    return this with { Settings = settings, Changes = Changes + 1, Modified = settings != SavedSettings };
  }

  /// <summary>
  /// Takes <paramref name="saved"/> as what's on disk. When no edit came in
  /// since the save was asked at <paramref name="at"/>, the form becomes the
  /// saved request; otherwise the form stays and only the dirty bit moves.
  /// </summary>
  public OpenRequest SavedAs(RequestDraft saved, int at)
  {
    // A save names the edit count it saw. If edits came in since (say it was asked at 4 and
    // Changes is now 6), the form keeps those edits and only the dirty bit is recomputed against
    // the new saved request.
    if (Changes != at)
      return this with { Saved = saved, Modified = !IsWhatIsSaved(Draft, saved) };
    // With no edits since, the form takes the saved instance itself, so later reference checks see
    // it as unchanged.
    return this with { Saved = saved, Draft = saved, Modified = false };
  }

  public OpenRequest SavedSettingsAs(ScopeSettingsDraft saved) =>
    this with { SavedSettings = saved, Modified = Settings != saved };

  public OpenRequest WithTheSettingsSaved(ScopeSettingsDraft settings) =>
    this with { Settings = settings, SavedSettings = settings, Modified = false };

  /// <summary>
  /// The body is checked on its own first; the rest is then compared by record equality with the
  /// saved body swapped in, so the body never counts twice.
  /// </summary>
  private static bool IsWhatIsSaved(RequestDraft draft, RequestDraft saved) =>
    IsTheBodySaved(draft.Body, saved.Body) && (draft with { Body = saved.Body }).Equals(saved);

  private static bool IsTheBodySaved(BodyDraft body, BodyDraft saved)
  {
    if (ReferenceEquals(body, saved)) return true;
    if (body.Type != saved.Type) return false;

    return body.Type switch
    {
      BodyType.Json => IsTheTextSaved(body.Json, saved.Json),
      BodyType.Text => IsTheTextSaved(body.Text, saved.Text),
      BodyType.Xml => IsTheTextSaved(body.Xml, saved.Xml),
      BodyType.GraphQl => IsTheTextSaved(body.GraphQlQuery, saved.GraphQlQuery)
        && IsTheTextSaved(body.GraphQlVariables, saved.GraphQlVariables),
      _ => body.Equals(saved),
    };
  }

  /// <summary>
  /// Texts count as saved only when they are the same string instance or both empty. An equal
  /// string built anew counts as a change.
  /// </summary>
  private static bool IsTheTextSaved(string text, string saved) =>
    ReferenceEquals(text, saved) || (text.Length == 0 && saved.Length == 0);

  /// <summary>
  /// Opens a saved request, or — given a kept <paramref name="draft"/> — that
  /// draft, with the secrets it didn't keep filled in from the saved request.
  /// </summary>
  public static OpenRequest Of(SavedRequest request, RequestDraft? draft = null)
  {
    var saved = new RequestDraft
    {
      Method = request.Method,
      Url = request.Url,
      Parameters = request.Parameters,
      Headers = request.Headers,
      Body = request.Body,
      Auth = request.Auth,
      Assertions = request.Assertions,
      Extractions = request.Extractions,
      PathValues = request.PathValues,
      BodySchema = request.BodySchema,
      PreRequestScript = request.PreRequestScript,
      TestScript = request.TestScript,
    };
    // A kept draft may lack its secrets. Any empty secret field takes the saved value.
    RequestDraft edited = draft is not null
      ? draft with { Auth = WithTheSecretsOf(draft.Auth, saved.Auth) }
      : saved;

    return new OpenRequest
    {
      Id = request.Id,
      Title = request.Name,
      Saved = saved,
      Draft = edited,
      Modified = edited != saved,
    };
  }

  /// <summary>
  /// Opens settings, or — given <paramref name="kept"/> settings — those, with
  /// the secrets they didn't keep filled in from the saved ones.
  /// </summary>
  public static OpenRequest OfSettings(
    Guid id, RenromexTabKind kind, string title, ScopeSettingsDraft settings, ScopeSettingsDraft? kept = null)
  {
    // A request tab must be opened with Of.
    ArgumentOutOfRangeException.ThrowIfEqual(kind, RenromexTabKind.Request);

    // Settings tabs carry a blank request so Saved and Draft are never null.
    var blank = new RequestDraft { Method = RequestMethod.Get, Url = string.Empty };
    // A secret variable kept with an empty value takes the value of the first saved secret
    // variable of the same name, or stays empty if there is none. Non-secret variables and filled
    // secrets stay as kept. SecretsUnread always comes from the saved settings.
    ScopeSettingsDraft edited = kept is not null
      ? kept with
      {
        Variables = [.. kept.Variables.Select(variable =>
          !variable.Secret || variable.Value.Length != 0
            ? variable
            : variable with
            {
              Value = settings.Variables
                .FirstOrDefault(saved => saved.Secret && saved.Name == variable.Name)?.Value ?? string.Empty,
            })],
        Auth = WithTheSecretsOf(kept.Auth, settings.Auth),
        SecretsUnread = settings.SecretsUnread,
      }
      : settings;

    return new OpenRequest
    {
      Id = id,
      Kind = kind,
      Title = title,
      Saved = blank,
      Draft = blank,
      SavedSettings = settings,
      Settings = edited,
      Modified = edited != settings,
    };
  }

  /// <summary>
  /// SecretUnreadOf always follows the saved auth, never the kept one.
  /// </summary>
  private static AuthDraft WithTheSecretsOf(AuthDraft kept, AuthDraft saved) =>
    kept with
    {
      Token = Either(kept.Token, saved.Token),
      Password = Either(kept.Password, saved.Password),
      KeyValue = Either(kept.KeyValue, saved.KeyValue),
      AwsSecretKey = Either(kept.AwsSecretKey, saved.AwsSecretKey),
      AwsSessionToken = Either(kept.AwsSessionToken, saved.AwsSessionToken),
      OAuthClientSecret = Either(kept.OAuthClientSecret, saved.OAuthClientSecret),
      OAuthPassword = Either(kept.OAuthPassword, saved.OAuthPassword),
      SecretUnreadOf = saved.SecretUnreadOf,
    };

  /// <summary>
  /// An empty kept value can't be told from one that wasn't kept, so it always yields the saved
  /// value.
  /// </summary>
  private static string Either(string kept, string saved) => kept.Length > 0 ? kept : saved;

  /// <summary>What a session keeps of this tab: its unsaved edits, if any.</summary>
  public RenromexTab Kept() => new()
  {
    Id = Id,
    Kind = Kind,
    Draft = !IsSettings && Modified ? Draft : null,
    Settings = IsSettings && Modified ? Settings : null,
  };
}
