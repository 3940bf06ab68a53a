using SylaZa.Application.Cookies;
using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Scripts;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Scripts;

/// <summary>
/// Builds a script execution wired to the same store, secret store, project and clock the surrounding feature uses,
/// so that a script run outside a send can read the keychain secrets a send would have read. The runner (or the
/// caller through the given readings) supplies the loaded values.
/// </summary>
internal sealed class ScriptRunner
{
    private readonly IScriptEngine _engine;
    private readonly IDispatcher _dispatcher;
    private readonly ICollectionContentRepository _contents;
    private readonly TimeProvider _clock;
    private readonly Random _random;
    private readonly IFakeData _fakeData;
    private readonly IHttpSender _sender;
    private readonly CookieJars _cookies;
    private readonly ScriptLimits _limits;
    private readonly ISecretStore _store;
    private readonly SavedProjectSecrets _secrets;

    /// <param name="store">The secret store the keychain secrets are read from.</param>
    /// <param name="secrets">The key the secrets are filed under when saved with the project.</param>
    /// <param name="clock">Supplies <c>$timestamp</c>, from the activity.</param>
    /// <param name="random">Generates the other dynamic variables, from the activity.</param>
    /// <param name="fakeData">Generates the fakes, from the activity.</param>
    /// <param name="sender">Carries a script's <c>sendRequest</c> out, from the activity.</param>
    /// <param name="cookies">Supplies a script's <c>cookies</c>, from the activity.</param>
    public ScriptRunner(IScriptEngine engine, IDispatcher dispatcher, ICollectionContentRepository contents, ISecretStore store, SavedProjectSecrets secrets, TimeProvider clock, Random random, IFakeData fakeData, IHttpSender sender, CookieJars cookies, ScriptLimits? limits = null)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(secrets);
        ArgumentNullException.ThrowIfNull(sender);
        ArgumentNullException.ThrowIfNull(cookies);
        ArgumentNullException.ThrowIfNull(engine);
        ArgumentNullException.ThrowIfNull(dispatcher);
        ArgumentNullException.ThrowIfNull(contents);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(random);
        ArgumentNullException.ThrowIfNull(fakeData);
        _engine = engine;
        _dispatcher = dispatcher;
        _contents = contents;
        _clock = clock;
        _random = random;
        _fakeData = fakeData;
        _sender = sender;
        _cookies = cookies;
        _limits = limits ?? ScriptLimits.Default;
        _store = store;
        _secrets = secrets;
    }

    /// <summary>
    /// Starts a script against the given collection and request's environment and script, with the given limits (the
    /// runner's limits, when none are given). Pass a send's readings, to stage a send in the same pass: a script run
    /// alongside a send then reads the variables and keychain secrets saved just before it, so both read one snapshot
    /// of the world. Pass the chain the user is running it in, so a mid-script send carries it on.
    /// </summary>
    public ScriptExecution Start(Guid? collection, Guid? request, ScriptLimits? limits = null, ScriptChain? chain = null, ScriptInfo? info = null, Dictionary<string, string>? execution = null, IterationRow? iterationData = null, SendReadings? readings = null)
    {
        // Without a send's readings, a fresh snapshot is read from the runner's own contents,
        // store and secrets; with them, the script and the send share one snapshot.
        var sending = readings ?? new SendReadings(_contents, _store, _secrets);
        var variables = new ScriptVariables(_dispatcher, sending, collection, request, Dynamic, execution, iterationData);
        // The sending side reads collection content from the same readings, so a mid-script send
        // sees what the variables see.
        return new ScriptExecution(_engine, variables, limits ?? _limits, new ScriptSending(_sender, _cookies, sending.Contents, collection, chain), info);
    }

    /// <summary>
    /// The collection and folder scripts a send against the given collection and request runs around its own.
    /// </summary>
    /// <remarks>
    /// Covers only the scripts the open request does not carry itself: those of the collection and the folders
    /// around the request. No collection, or one whose content cannot be read, has none.
    /// </remarks>
    public async Task<IReadOnlyList<InheritedScripts>> AroundAsync(Guid? collection, Guid? request, SendReadings readings, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(readings);

        // A null collection skips reading entirely, and a read that yields no content is treated
        // the same way.
        var content = collection is not { } projectId
            ? null
            : (await readings.Contents.ReadAsync(new SavedProjectId(projectId), cancellationToken).ConfigureAwait(false)).Content;

        if (content is null)
        {
            // An empty list, not null, so callers can iterate without a check.
            return [];
        }

        // A request not found in the collection leaves the folder null; the folders around it are
        // then whatever the content reports for no folder.
        var folder = content.Requests.FirstOrDefault(each => each.Id.Value == request)?.Folder;

        // The collection's scripts always come first, ahead of any folder's, so the list runs from
        // the outermost scope inward as far as the content orders its folders.
        var around = new List<InheritedScripts>
        {
            new()
            {
                Origin = ScriptOrigin.Collection,
                PreRequestScript = content.Settings.PreRequestScript,
                TestScript = content.Settings.TestScript,
            },
        };

        // The lambda parameter shadows the list name; inside it, around is a folder, not the list.
        around.AddRange(content.FoldersAround(folder).Select(around => new InheritedScripts
        {
            Origin = ScriptOrigin.OfFolder(around.Name),
            PreRequestScript = around.Settings.PreRequestScript,
            TestScript = around.Settings.TestScript,
        }));

        return around.AsReadOnly();
    }

    /// <summary>
    /// The value of a dynamic variable, generated fresh on each read.
    /// </summary>
    private string Dynamic(string name)
    {
        // Replace the one token alone: an unresolved value would come back as itself, which for a dynamic name is
        // never its own value, so it answers null.
        if (!name.StartsWith('$'))
        {
            // Only names starting with '$' are dynamic; anything else answers null without
            // building a substitution.
            return null;
        }

        // Substituting over an empty variable set means only dynamic names can resolve, and a new
        // substitution per read gives a freshly generated value every time.
        var substitution = VariableSubstitution.Over([], _clock, _random, faked => _fakeData.ValueOf(faked, _random));
        // Five braces on each side: four escaped braces plus the interpolation, so "$guid" becomes
        // "{{$guid}}".
        var generated = substitution.Replace($"{{{{{name}}}}}");

        // Any unresolved token means the name is not a known dynamic variable, so null is returned
        // instead of the echoed token.
        return substitution.Unresolved.Count <= 0 ? generated : null;
    }
}
