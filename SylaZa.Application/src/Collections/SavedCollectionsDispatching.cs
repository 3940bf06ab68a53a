using SylaZa.Contracts.Collections;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Application.Collections;

/// <summary>
/// The operations the collections demux offers through the dispatcher.
/// </summary>
public static class SavedCollectionsDispatching
{
	/// <summary>
	/// Lists the collections.
	/// </summary>
	/// <param name="dispatcher">The dispatcher.</param>
	/// <param name="cancellationToken">The cancellation.</param>
	/// <returns>The collections.</returns>
	public static async Task<SavedCollections> ListCollectionsAsync(
		this IDispatcher dispatcher,
		CancellationToken cancellationToken)
	{
		var reading = await dispatcher.QueryAsync(
			new ListSavedProjects<CollectionDetails>(),
			cancellationToken
		).ConfigureAwait(false);

		// UnreadableFileMovedTo passes on where an unreadable store was moved aside, so the caller
		// can report it while still getting the collections that were read.
		return new SavedCollections
		{
			Collections = [.. reading.Projects.Select(Summarized)],
			UnreadableFileMovedTo = reading.MovedAside,
		};
	}

	/// <summary>
	/// Gets one of the collections.
	/// </summary>
	/// <param name="dispatcher">The dispatcher.</param>
	/// <param name="id">Which one.</param>
	/// <param name="cancellationToken">The cancellation.</param>
	/// <returns>The answer.</returns>
	public static async Task<CollectionAnswer> GetCollectionAsync(
		this IDispatcher dispatcher,
		Guid id,
		CancellationToken cancellationToken)
	{
		var collection = await dispatcher.QueryAsync(
			new GetSavedProject<CollectionDetails>(id),
			cancellationToken
		).ConfigureAwait(false);

		// A null from the query means no collection has this id.
		return collection is not null
			? CollectionAnswer.Found(Summarized(collection))
			: CollectionAnswer.Refused(CollectionRefusal.NotFound);
	}

	/// <summary>
	/// Creates a collection.
	/// </summary>
	/// <param name="dispatcher">The dispatcher.</param>
	/// <param name="name">Its name.</param>
	/// <param name="cancellationToken">The cancellation.</param>
	/// <returns>The answer.</returns>
	public static async Task<NewCollectionAnswer> CreateCollectionAsync(
		this IDispatcher dispatcher,
		string name,
		CancellationToken cancellationToken)
	{
		// The name is checked before anything is read, so an invalid name is refused without
		// touching saved data.
		if (!CollectionName.TryParse(name, out var parsed, out var error))
			return NewCollectionAnswer.Refused(Refusal(error!));

		var reading = await dispatcher.QueryAsync(
			new ListSavedProjects<CollectionDetails>(),
			cancellationToken
		).ConfigureAwait(false);

		// The clash check and the add are separate dispatches, so two creates racing with one name
		// can both pass it.
		if (Taken(reading.Projects, parsed))
			return NewCollectionAnswer.Refused(CollectionRefusal.NameTaken);

		// A new collection starts with empty details and a fresh id, which is returned to the
		// caller.
		var collection = new SavedProject<CollectionDetails>
		{
			Id = Identifier.New<SavedProjectId>(),
			Name = ProjectNameOf(parsed),
			Details = CollectionDetails.Empty(),
		};

		await dispatcher.SendAsync(
			new AddSavedProject<CollectionDetails>(collection),
			cancellationToken
		).ConfigureAwait(false);

		return NewCollectionAnswer.Created(collection.Id.Value);
	}

	/// <summary>
	/// Renames a collection.
	/// </summary>
	/// <param name="dispatcher">The dispatcher.</param>
	/// <param name="id">Which one.</param>
	/// <param name="name">Its new name.</param>
	/// <param name="cancellationToken">The cancellation.</param>
	/// <returns>The answer.</returns>
	public static async Task<CollectionChangeAnswer> RenameCollectionAsync(
		this IDispatcher dispatcher,
		Guid id,
		string name,
		CancellationToken cancellationToken)
	{
		if (!CollectionName.TryParse(name, out var parsed, out var error))
			return CollectionChangeAnswer.Refused(Refusal(error!));

		var reading = await dispatcher.QueryAsync(
			new ListSavedProjects<CollectionDetails>(),
			cancellationToken
		).ConfigureAwait(false);

		// A missing id is checked before the name clash, so an unknown collection is refused as
		// not found even when the name is also taken.
		if (reading.Projects.All(collection => collection.Id.Value != id))
			return CollectionChangeAnswer.Refused(CollectionRefusal.NotFound);

		if (Taken(reading.Projects, parsed, id))
			return CollectionChangeAnswer.Refused(CollectionRefusal.NameTaken);

		var change = await dispatcher.SendAsync(
			new RenameSavedProject<CollectionDetails>(id, parsed.Value),
			cancellationToken
		).ConfigureAwait(false);

		// The collection can be removed between the listing and this send, so a change that is not
		// done is also answered as not found.
		return change.IsDone
			? CollectionChangeAnswer.Done()
			: CollectionChangeAnswer.Refused(CollectionRefusal.NotFound);
	}

	/// <summary>
	/// Sets or mutes the color of a collection.
	/// </summary>
	/// <param name="dispatcher">The dispatcher.</param>
	/// <param name="id">Which one.</param>
	/// <param name="color">Its color, unset to mute it.</param>
	/// <param name="cancellationToken">The cancellation.</param>
	/// <returns>The answer.</returns>
	public static async Task<CollectionChangeAnswer> RecolorCollectionAsync(
		this IDispatcher dispatcher,
		Guid id,
		Jalronor.Sdk.Desktop.Projects.IdentityColor? color,
		CancellationToken cancellationToken)
	{
		// Nothing is read first, so an unknown id is only caught by the change not being done; a
		// null color mutes the collection.
		var change = await dispatcher.SendAsync(
			new RecolorSavedProject<CollectionDetails>(id, color),
			cancellationToken
		).ConfigureAwait(false);

		return change.IsDone
			? CollectionChangeAnswer.Done()
			: CollectionChangeAnswer.Refused(CollectionRefusal.NotFound);
	}

	/// <summary>
	/// Duplicates a collection.
	/// </summary>
	/// <param name="dispatcher">The dispatcher.</param>
	/// <param name="id">Which one.</param>
	/// <param name="cancellationToken">The cancellation.</param>
	/// <returns>The answer.</returns>
	public static Task<NewCollectionAnswer> DuplicateCollectionAsync(
		this IDispatcher dispatcher,
		Guid id,
		CancellationToken cancellationToken)
	{
		// Duplicating is handled in full by its own request, which already answers with a new
		// collection answer.
		return dispatcher.SendAsync(new DuplicateCollection(id), cancellationToken);
	}

	/// <summary>
	/// Removes a collection.
	/// </summary>
	/// <param name="dispatcher">The dispatcher.</param>
	/// <param name="id">Which one.</param>
	/// <param name="cancellationToken">The cancellation.</param>
	/// <returns>The answer.</returns>
	public static async Task<CollectionChangeAnswer> RemoveCollectionAsync(
		this IDispatcher dispatcher,
		Guid id,
		CancellationToken cancellationToken)
	{
		// Removing is refused as not found unless the collection can be read first, since the
		// remove send gives no result that is checked.
		var collection = await dispatcher.QueryAsync(
			new GetSavedProject<CollectionDetails>(id),
			cancellationToken
		).ConfigureAwait(false);

		if (collection is null)
			return CollectionChangeAnswer.Refused(CollectionRefusal.NotFound);

		await dispatcher.SendAsync(
			new RemoveSavedProject<CollectionDetails>(id),
			cancellationToken
		).ConfigureAwait(false);

		return CollectionChangeAnswer.Done();
	}

	/// <summary>
	/// Only the request list is taken from the details into the summary.
	/// </summary>
	private static CollectionSummary Summarized(SavedProject<CollectionDetails> collection)
	{
		return new CollectionSummary
		{
			Id = collection.Id.Value,
			Name = collection.Name.Value,
			Initials = collection.Initials,
			Color = collection.Color,
			ChosenColor = collection.ChosenColor,
			Requests = collection.Details.Requests,
		};
	}

	/// <summary>
	/// Names are compared ordinal and case-insensitive, so "Auth" and "auth" clash. When by is set,
	/// that collection is skipped, so renaming one to its own name or to a new casing of it is not
	/// refused as taken.
	/// </summary>
	private static Boolean Taken(
		IEnumerable<SavedProject<CollectionDetails>> saved,
		CollectionName name,
		Guid? by = null)
	{
		return saved.Any(collection =>
			collection.Id.Value != by
			&& String.Equals(collection.Name.Value, name.Value, StringComparison.OrdinalIgnoreCase));
	}

	private static SavedProjectName ProjectNameOf(CollectionName name)
	{
		// A name that passed CollectionName.TryParse is expected to also be a valid saved project
		// name; if the two rules ever disagree, creating throws here instead of refusing.
		if (!SavedProjectName.TryParse(name.Value, out var project, out var error))
			throw new InvalidOperationException($"'{name.Value}' is a name of a collection and not one of a saved project.");

		return project;
	}

	/// <summary>
	/// Only the two name codes map to refusals. Any other code throws, so a new rule in
	/// CollectionName.TryParse needs a case here before it can be refused.
	/// </summary>
	private static CollectionRefusal Refusal(Jalronor.Sdk.Domain.Error error)
	{
		return error.Code switch
		{
			"renromex.collections.name_required" => CollectionRefusal.NameRequired,
			"renromex.collections.name_too_long" => CollectionRefusal.NameTooLong,
			_ => throw new ArgumentOutOfRangeException(nameof(error), error.Code, "The error is not one of the name of a collection."),
		};
	}
}
