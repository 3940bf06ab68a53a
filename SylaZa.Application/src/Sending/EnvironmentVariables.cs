using SylaZa.Application.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Sending;

/// <summary>The variables a request resolves against, layered and in precedence order: the global one, the collection, every folder down to the request's, the selected environment, and an iteration's data row. Every layer keeps its own names, so the merge below is the rule: a name in several layers takes its value from the latest, but is listed where it was first declared.</summary>
internal sealed class EnvironmentVariables
{
	private readonly IReadOnlyList<Layer> _layers;
	private readonly string? _environment;

	/// <summary>
	/// The layer list is never mutated after construction; Over and Under build new instances, so
	/// one set of variables may be widened for a run without touching the one it came from.
	/// </summary>
	private EnvironmentVariables(IReadOnlyList<Layer> layers, string? environment)
	{
		_layers = layers;
		_environment = environment;
	}

	/// <summary>
	/// No layers at all, so every name is unresolved and nothing is ever read from a secret store.
	/// </summary>
	public static EnvironmentVariables None() => new([], environment: null);

	/// <summary>The variables in scope for a request found by its id, scoped to the folder that request sits in.</summary>
	public static EnvironmentVariables Of(SavedProjectSecrets secrets, CollectionContent content, Guid? request)
	{
		ArgumentNullException.ThrowIfNull(secrets);
		ArgumentNullException.ThrowIfNull(content);
		// A request id that matches nothing, or a null id, leaves the folder null, which scopes
		// the variables to the collection and the environment only.
		return Within(secrets, content, content.Requests.FirstOrDefault(each => each.Id.Value == request)?.Folder);
	}

	public static EnvironmentVariables Within(SavedProjectSecrets secrets, CollectionContent content, FolderId? folder)
	{
		ArgumentNullException.ThrowIfNull(secrets);
		ArgumentNullException.ThrowIfNull(content);
		List<Layer> layers =
		[
			Layer(VariableSource.Collection, content.Settings.Variables,
				CollectionDetails.ScopeSecretOf(null)),
			..content.FoldersAround(folder).Select(around =>
				Layer(VariableSource.Folder(around.Name), around.Settings.Variables,
					CollectionDetails.ScopeSecretOf(around.Id)))
		];
		// With no environment in use there is no environment layer, and refusals report a null
		// environment.
		ApiEnvironment? selected = content.EnvironmentInUse;
		if (selected is not null)
			layers.Add(Layer(VariableSource.Environment(selected.Name), selected.Variables,
				CollectionDetails.EnvironmentSecretOf(selected.Id)));
		return new EnvironmentVariables(layers, content.EnvironmentInUse?.Name);

		// Each layer reads its own secret file through the scope name it was built with, so a
		// folder's secrets never come from the collection's file.
		Layer Layer(VariableSource source, IReadOnlyList<Variable> variables, string name) =>
			new(source, variables, cancellationToken =>
				SylaZa.Application.Requests.SecretAccess.ReadAsync(secrets, content.Id, name, cancellationToken));
	}

	/// <summary>The globals underneath every other layer, so a collection, a folder, or an environment may shadow one without editing the record globals keep for themselves.</summary>
	public EnvironmentVariables Over(GlobalVariables globals, ISecretStore store)
	{
		ArgumentNullException.ThrowIfNull(globals);
		ArgumentNullException.ThrowIfNull(store);
		Layer layer = new(VariableSource.Global, globals.Variables,
			cancellationToken => SylaZa.Application.Environments.GlobalSecrets.ReadAsync(store, cancellationToken));
		return new EnvironmentVariables([layer, .. _layers], _environment);
	}

	/// <summary>The data row's cells above every layer, since the row was written for one iteration of this run rather than for anything the collection declared.</summary>
	public EnvironmentVariables Under(IterationRow? row)
	{
		if (row is null)
			return this;
		List<Variable> cells = [];
		cells.AddRange(row.Texts.Select(pair => new Variable { Name = pair.Key, Value = pair.Value, Secret = false }));
		// Data cells are never secret, so this reader is never called; it returns an empty
		// readable text only to satisfy the layer's shape.
		Layer layer = new(VariableSource.IterationData, cells, _ => Task.FromResult((true, string.Empty)));
		IReadOnlyList<Layer> below = _layers;
		Layer[] extended = new Layer[1 + below.Count];
		for (int i = 0; i < below.Count; i++)
			extended[i] = below[i];
		extended[below.Count] = layer;
		return new EnvironmentVariables(extended, _environment);
	}

	/// <summary>The variable's value, read from its scope's file only when the variable is a secret, because a secret is the one kind that is not there to be read until it is asked for.</summary>
	public async Task<IReadOnlyList<Variable>?> ValuesAsync(IReadOnlyList<string> names, CancellationToken cancellationToken)
	{
		// Only layers that win a secret among the requested names are opened, and each at most
		// once, because Secrets stays cached on the layer after the first read.
		foreach (Layer layer in SecretLayersAmong(names).Where(layer => layer.Secrets is null))
		{
			(bool readable, string text) = await layer.ReadSecretsAsync(cancellationToken).ConfigureAwait(false);
			if (!readable)
				return null;
			layer.Secrets = SylaZa.Application.Environments.EnvironmentSecrets.Read(text);
		}
		List<Variable> values = [];
		// A secret whose layer was not opened here is left out, so a secret not among the
		// requested names never appears with an empty value.
		values.AddRange(Winners()
			.Where(winner => !winner.Variable.Secret || winner.Layer.Secrets is not null)
			.Select(winner => winner.Variable.Secret
				? winner.Variable with { Value = winner.Layer.Secrets!.GetValueOrDefault(winner.Variable.Name, string.Empty) }
				: winner.Variable));
		return values;
	}

	/// <summary>Every name in scope at once, each carrying its value and the source it resolves from, which is what highlighting a `{{name}}` before it is sent needs.</summary>
	public IReadOnlyList<ScopedVariable> InScope()
	{
		List<ScopedVariable> scoped = [];
		scoped.AddRange(Winners().Select(winner => new ScopedVariable
		{
			Name = winner.Variable.Name,
			Value = winner.Variable.Secret ? null : winner.Variable.Value,
			Secret = winner.Variable.Secret,
			Source = winner.Layer.Source,
			Hidden = HiddenBy(winner.At, winner.Variable.Name)
		}));
		return scoped;
	}

	public VariableSource? SourceOf(string name) => WinnerOf(name)?.Layer.Source;

	/// <summary>Every name Send was asked to substitute that no layer knows, with the environment that was in use, so the not-sent screen can name both rather than saying what was typed wrong and nothing else.</summary>
	public VariableRefusal Unresolved(IReadOnlyList<string> names) => Refusal(names, secretRefused: false);

	/// <summary>A variable the only layer holding it keeps as a secret, refused because the secret cannot be opened, is not the same mistake as one no layer declares, and the next thing to do is to open that environment rather than to rename anything.</summary>
	public VariableRefusal SecretsRefused(IReadOnlyList<string> names)
	{
		List<string> declared = [];
		// A name with no winner, or whose winner is plain, is dropped, since only a secret can be
		// refused for being unreadable.
		declared.AddRange(names.Where(name =>
		{
			Winner? winner = WinnerOf(name);
			return winner is not null && winner.Value.Variable.Secret;
		}));
		return Refusal(declared, secretRefused: true);
	}

	private VariableRefusal Refusal(IReadOnlyList<string> names, bool secretRefused)
	{
		VariableRefusal refusal = new()
		{
			Environment = _environment,
			Names = names
		};
		List<string> environment = [];
		// Dynamic names are split from the rest so the screen can tell a generated value apart
		// from one an environment should have declared.
		environment.AddRange(names.Where(name => !SylaZa.Domain.Sending.DynamicVariables.IsDynamic(name)));
		refusal.EnvironmentNames = environment;
		List<string> dynamic = [];
		dynamic.AddRange(names.Where(SylaZa.Domain.Sending.DynamicVariables.IsDynamic));
		refusal.DynamicNames = dynamic;
		refusal.SecretRefused = secretRefused;
		return refusal;
	}

	private IEnumerable<Layer> SecretLayersAmong(IReadOnlyList<string> names) =>
		names.Select(WinnerOf).Where(winner => winner?.Variable.Secret is true).Select(winner => winner!.Value.Layer).Distinct();

	/// <summary>Each name once, with the value of the layer that declares it most recently, listed in the order the layers first declared the names.</summary>
	private IEnumerable<Winner> Winners()
	{
		HashSet<string> met = new(StringComparer.Ordinal);
		foreach (Layer layer in _layers)
			foreach (string name in layer.Named.Names)
				if (met.Add(name))
					yield return WinnerOf(name)!.Value;
	}

	private Winner? WinnerOf(string name)
	{
		// Searching from the top layer down makes the latest layer win; with collection, folder
		// and environment all declaring "host", the environment's value is used.
		for (int at = _layers.Count - 1; at >= 0; at--)
			if (_layers[at].Named.ByName.TryGetValue(name, out Variable? variable))
				return new Winner(_layers[at], variable, at);
		return null;
	}

	/// <summary>Every layer below the winner that declares the name, nearest first, so the tooltip may say which value this one covered.</summary>
	private IReadOnlyList<VariableSource> HiddenBy(int at, string name)
	{
		List<VariableSource> hidden = [];
		// At is the winner's index, so only layers beneath it are listed; a name declared in
		// layers 0, 2 and 4 reports 2 then 0 as hidden by 4.
		for (int below = at - 1; below >= 0; below--)
			if (_layers[below].Named.ByName.ContainsKey(name))
				hidden.Add(_layers[below].Source);
		return hidden;
	}

	private sealed class Layer(VariableSource source, IReadOnlyList<Variable> variables, Func<CancellationToken, Task<(bool Ok, string Text)>> readSecrets)
	{
		private NamedVariables? _named;

		public VariableSource Source { get; } = source;

		/// <summary>Reads the readable text of this layer's secrets, or reports that they cannot be read.</summary>
		public Func<CancellationToken, Task<(bool Ok, string Text)>> ReadSecretsAsync { get; } = readSecrets;

		public IReadOnlyDictionary<string, string>? Secrets { get; set; }

		/// <summary>
		/// Built lazily and once, since the variables a layer was given never change.
		/// </summary>
		public NamedVariables Named => _named ??= NamedVariables.Of(variables);
	}

	/// <summary>The names in a scope next to their values, of which the first declaration of a name wins.</summary>
	private sealed record NamedVariables(IReadOnlyList<string> Names, IReadOnlyDictionary<string, Variable> ByName)
	{
		public static NamedVariables Of(IReadOnlyList<Variable> variables)
		{
			List<string> names = new(variables.Count);
			Dictionary<string, Variable> byName = new(variables.Count, StringComparer.Ordinal);
			foreach (Variable variable in variables)
				if (byName.TryAdd(variable.Name, variable))
					names.Add(variable.Name);
			return new NamedVariables(names, byName);
		}
	}

	private readonly record struct Winner(Layer Layer, Variable Variable, int At);
}
