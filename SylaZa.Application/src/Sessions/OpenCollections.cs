/*
 * Tracks which collection each desktop window shows, saves the list of open collections for
 * reopening at start, and saves each collection's window bounds so a reopened window gets them
 * back. ReadAsync loads the reopening choice and saved places once, and Recall hands a new window
 * any pending bounds. Window and bounds events from the attached IDesktopWindows update the shown
 * map, send commands and rewrite the saved list. Every mutable field is guarded by _gate, while
 * _keeping serializes each read-modify-write of a settings section.
 */
namespace SylaZa.Application.Sessions;

using SylaZa.Application.Collections;
using SylaZa.Application.Cookies;
using SylaZa.Application.Settings;
using SylaZa.Domain.Sessions;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Extensions.DependencyInjection;

public sealed class OpenCollections : IDisposable
{
	private readonly IServiceScopeFactory _scopes;
	private readonly SavedCollectionsChanges _changes;
	/// <summary>
	/// No lock on _gate is held across an await; each one only copies or swaps fields.
	/// </summary>
	private readonly Lock _gate = new();
	private readonly Dictionary<DesktopWindowId, Shown> _shown = [];
	/// <summary>
	/// Shared by ReadThePlacesAsync, KeepAsync and KeepThePlacesAsync, so the saved list and saved
	/// places are never read and written by two of them at once.
	/// </summary>
	private readonly SemaphoreSlim _keeping = new(1, 1);
	private readonly SemaphoreSlim _reading = new(1, 1);
	private IDesktopWindows? _windows;
	/// <summary>
	/// Created on the first Dispatch or GuardTheEnding and kept until Dispose, because commands
	/// sent from events and the close guard need a scope that outlives one call.
	/// </summary>
	private IServiceScope? _app;
	private IDisposable? _guard;
	private IReadOnlyList<Guid> _reopening = [];
	private WindowPlaces _places = WindowPlaces.Default;
	/// <summary>
	/// Bounds for the next Recall; Recall clears them, so only one window receives a given place.
	/// </summary>
	private DesktopWindowBounds? _pending;
	private bool _read;
	private bool _recalled;
	/// <summary>
	/// The window that recalled before the settings were read, and so opened without a saved place.
	/// </summary>
	private DesktopWindowId? _unplaced;
	/// <summary>
	/// The first reopened collection, set only when it had a saved place that the unplaced window
	/// missed.
	/// </summary>
	private Guid? _missed;
	private bool _taken;
	/// <summary>
	/// Set by the close guard once the app is ending; KeepAsync and GuardTheEnding then do nothing,
	/// so windows closing with the app leave the saved list alone.
	/// </summary>
	private bool _ending;

	public OpenCollections(IServiceScopeFactory scopes, SavedCollectionsChanges changes)
	{
		ArgumentNullException.ThrowIfNull(scopes);
		ArgumentNullException.ThrowIfNull(changes);
		_scopes = scopes;
		_changes = changes;
		changes.Removed += Removed;
	}

	public event Action? Changed;

	public void Attach(IDesktopWindows windows)
	{
		ArgumentNullException.ThrowIfNull(windows);
		lock (_gate)
		{
			// Only the first windows attached are kept and subscribed; later calls change nothing.
			if (_windows is not null)
			{
				return;
			}

			_windows = windows;
		}

		windows.Changed += WindowsChanged;

		windows.BoundsChanged += BoundsChanged;

		GuardTheEnding();
	}

	public async Task ReadAsync(CancellationToken cancellationToken)
	{
		await _reading.WaitAsync(cancellationToken).ConfigureAwait(false);

		try
		{
			// A completed read is never repeated, but a cancellation or an unexpected exception
			// leaves _read false, so the next caller tries again.
			if (_read)
			{
				return;
			}

			IReadOnlyList<Guid> ids;
			await using (AsyncServiceScope scope = _scopes.CreateAsyncScope())
			{
				IDispatcher dispatcher = scope.ServiceProvider.GetRequiredService<IDispatcher>();
				try
				{
					await EarlierReopening.CarryAsync(
						scope.ServiceProvider.GetRequiredService<IDesktopSettingsStore>(),
						dispatcher,
						cancellationToken).ConfigureAwait(false);
					ReopeningChoice reopening = await dispatcher.QueryAsync(
						new GetReopening(),
						cancellationToken).ConfigureAwait(false);
					GeneralSettings general = await dispatcher.QueryAsync(
						new GetDesktopSettingsSection<GeneralSettings>(),
						cancellationToken).ConfigureAwait(false);
					await ReadThePlacesAsync(dispatcher, cancellationToken).ConfigureAwait(false);
					// With reopening at start turned off, nothing is reopened even if collections
					// were saved as open.
					ids = reopening.AtStart ? general.OpenCollections : [];
				}
				catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
				{
					// A settings file that can't be read just means nothing reopens; the read
					// still counts as done.
					ids = [];
				}

				lock (_gate)
				{
					_reopening = ids;
					_read = true;
					// If Recall already ran, say for window W, and collection A has a saved place,
					// A is stored as missed so W's bounds don't overwrite A's place. Without a
					// place, W stops being unplaced and its bounds are kept as usual.
					DesktopWindowBounds? place = ids.Count >= 1 ? _places.Of(ids[0]) : null;
					if (!_recalled)
					{
						// No window has recalled yet, so the first one gets the first reopened
						// collection's place.
						_pending = place;
					}
					else if (place is not null)
					{
						_missed = ids.Count >= 1 ? ids[0] : null;
					}
					else
					{
						_unplaced = null;
					}
				}
			}
		}
		finally
		{
			_reading.Release();
		}
	}

	private async Task ReadThePlacesAsync(IDispatcher dispatcher, CancellationToken cancellationToken)
	{
		await _keeping.WaitAsync(cancellationToken).ConfigureAwait(false);

		try
		{
			WindowPlaces places = await dispatcher.QueryAsync(
				new GetDesktopSettingsSection<WindowPlaces>(),
				cancellationToken).ConfigureAwait(false);
			lock (_gate)
			{
				_places = places;
			}
		}
		finally
		{
			_keeping.Release();
		}
	}

	public async Task<IReadOnlyList<Guid>> TakeTheReopeningAsync(CancellationToken cancellationToken)
	{
		await ReadAsync(cancellationToken).ConfigureAwait(false);

		lock (_gate)
		{
			// The list is handed out once; every later call gets an empty list, so collections are
			// not reopened twice.
			if (_taken)
			{
				return [];
			}
			_taken = true;
			return _reopening;
		}
	}

	public DesktopWindowBounds? Recall(DesktopWindowId window)
	{
		lock (_gate)
		{
			// Only the first recall that comes before the read marks its window as unplaced.
			if (!_recalled && !_read)
			{
				_unplaced = window;
			}
			_recalled = true;
			DesktopWindowBounds? pending = _pending;
			_pending = null;
			return pending;
		}
	}

	public IDesktopWindow? WindowOf(Guid collection)
	{
		lock (_gate)
		{
			return _shown.Values.FirstOrDefault(shown => shown.Collection == collection)?.Window;
		}
	}

	public async Task ShowAsync(IDesktopWindow window, Guid? collection)
	{
		ArgumentNullException.ThrowIfNull(window);

		lock (_gate)
		{
			// Showing the same collection again in the same window raises no event and saves
			// nothing.
			if (_shown.TryGetValue(window.Id, out Shown? shown)
				&& shown.Collection == collection)
			{
				return;
			}

			_shown[window.Id] = new Shown(window, collection);
		}

		Changed?.Invoke();

		await KeepAsync().ConfigureAwait(false);
	}

	public async Task OpenAsync(Guid collection, string route, CancellationToken cancellationToken)
	{
		IDesktopWindows windows = _windows
			?? throw new InvalidOperationException(
				"The windows of the app are attached before a window is opened.");
		IDesktopWindow? shown = WindowOf(collection);
		// If the window that shows the collection can't be activated, a new window is opened.
		if (shown is not null && windows.Activate(shown.Id))
		{
			return;
		}

		await ReadAsync(cancellationToken).ConfigureAwait(false);
		lock (_gate)
		{
			// The window that OpenAsync is about to open picks up this place through Recall.
			_pending = _places.Of(collection);
		}

		try
		{
			await windows.OpenAsync(route, cancellationToken).ConfigureAwait(false);
		}
		finally
		{
			// Cleared whether or not the window recalled it, so a later window doesn't get this
			// collection's place.
			lock (_gate)
			{
				_pending = null;
			}
		}
	}

	public async Task<bool> CloseAsync(Guid collection, CancellationToken cancellationToken)
	{
		IDesktopWindow? shown = WindowOf(collection);
		if (shown is null)
		{
			// A collection that no window shows counts as closed.
			return true;
		}

		_windows?.Activate(shown.Id);

		// The result is whatever the window reports for its close request.
		return await shown.RequestCloseAsync(cancellationToken).ConfigureAwait(false);
	}

	public void Dispose()
	{
		if (_windows is IDesktopWindows windows)
		{
			windows.Changed -= WindowsChanged;
			windows.BoundsChanged -= BoundsChanged;
		}

		_changes.Removed -= Removed;
		_guard?.Dispose();
		_app?.Dispose();
		_keeping.Dispose();
		_reading.Dispose();
	}

	private void WindowsChanged()
	{
		IReadOnlyList<DesktopWindowId> open = _windows?.Open ?? [];
		List<Guid> closed = [];
		int lingered;
		lock (_gate)
		{
			List<KeyValuePair<DesktopWindowId, Shown>> gone = [.. _shown
				.Where(shown => !open.Contains(shown.Key))];
			// Every entry in gone comes from _shown, so each Remove succeeds and lingered equals
			// the number of windows that closed.
			lingered = gone.Count(shown => _shown.Remove(shown.Key));
			// A collection's cookie jar is let go only when no remaining window still shows it.
			closed.AddRange(gone
				.Select(shown => shown.Value.Collection)
				.OfType<Guid>()
				.Where(collection => _shown.Values.All(shown => shown.Collection != collection))
				.Distinct());
		}

		GuardTheEnding();

		if (lingered == 0)
		{
			return;
		}

		foreach (Guid collection in closed)
		{
			Dispatch(new LetGoOfTheCookieJar(collection));
		}

		Changed?.Invoke();
		// When the last window closes, the list is not rewritten, so the collections that were
		// open stay saved for the next start.
		if (open.Count > 0)
		{
			KeepAsync();
		}
	}

	private void BoundsChanged(DesktopWindowId window, DesktopWindowBounds bounds)
	{
		Guid? collection;
		lock (_gate)
		{
			collection = _shown.TryGetValue(window, out Shown? shown) ? shown.Collection : null;
			// A window recalled before the settings were read got no place of its own;
			// until the read, or while it shows the collection whose place it missed,
			// its bounds are not kept, so the saved place stays.
			if (window == _unplaced && (!_read || collection == _missed))
			{
				return;
			}
		}
		// Windows showing no collection have no place to keep.
		if (collection is not Guid id)
		{
			return;
		}

		Dispatch(new KeepWindowPlace(id, bounds));
	}

	private void Dispatch(Jalronor.Sdk.Application.Commands.ICommand command)
	{
		IDispatcher dispatcher;
		lock (_gate)
		{
			// The lazily made app scope is shared with GuardTheEnding, so the dispatcher outlives
			// this call.
			_app ??= _scopes.CreateScope();
			dispatcher = _app.ServiceProvider.GetRequiredService<IDispatcher>();
		}
		// Not awaited, so event handlers return at once; SendAsync absorbs file and disposal
		// failures.
		SendAsync(dispatcher, command);
	}

	private static async Task SendAsync(
		IDispatcher dispatcher,
		Jalronor.Sdk.Application.Commands.ICommand command)
	{
		try
		{
			await dispatcher.SendAsync(command, CancellationToken.None).ConfigureAwait(false);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
			or ObjectDisposedException)
		{
			// Lingering is what the app already does so far as its window is concerned.
		}
	}

	private void GuardTheEnding()
	{
		IDesktopLifetime lifetime;
		IDisposable guard;
		lock (_gate)
		{
			if (_windows is null || _ending)
			{
				return;
			}

			_app ??= _scopes.CreateScope();
			lifetime = _app.ServiceProvider.GetRequiredService<IDesktopLifetime>();
			// The earlier guard is disposed before a new one is added, so this class keeps just
			// the latest.
			_guard?.Dispose();
			_guard = null;
		}

		// The guard marks the app as ending, so the windows closing with it no longer
		// change the record of the open collections, and always lets the ending through.
		guard = lifetime.AddCloseGuard(_ =>
		{
			lock (_gate)
			{
				_ending = true;
			}
			return Task.FromResult(true);
		});
		lock (_gate)
		{
			_guard = guard;
		}
	}

	private async Task KeepAsync()
	{
		await _keeping.WaitAsync().ConfigureAwait(false);

		try
		{
			GeneralSettings general;
			IReadOnlyList<Guid> open;
			lock (_gate)
			{
				if (_ending)
				{
					return;
				}

				// Collections in window-number order, one entry each; windows that show none are
				// skipped.
				List<Guid> ids = [];
				ids.AddRange(_shown
					.OrderBy(shown => shown.Key.Number)
					.Select(shown => shown.Value.Collection)
					.OfType<Guid>()
					.Distinct());
				open = ids;
			}

			await using AsyncServiceScope scope = _scopes.CreateAsyncScope();
			IDispatcher dispatcher = scope.ServiceProvider.GetRequiredService<IDispatcher>();
			general = await dispatcher.QueryAsync(
				new GetDesktopSettingsSection<GeneralSettings>()).ConfigureAwait(false);
			GeneralSettings changed = general with { OpenCollections = open };
			// A save is sent only when the changed settings compare unequal to those just read.
			if (changed != general)
			{
				await dispatcher.SendAsync(
					new SaveDesktopSettingsSection<GeneralSettings>(changed)).ConfigureAwait(false);
			}
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
			or ObjectDisposedException)
		{
			// The app lingering is not worth a crash; the window that is shut next
			// keeps the record current either way.
		}
		finally
		{
			_keeping.Release();
		}
	}

	private void Removed(Guid collection)
	{
		// Not awaited; ForgetThePlaceAsync catches the disposal that can happen once the app has
		// ended.
		_ = ForgetThePlaceAsync(collection);
	}

	private async Task ForgetThePlaceAsync(Guid collection)
	{
		try
		{
			await using AsyncServiceScope scope = _scopes.CreateAsyncScope();
			await KeepThePlacesAsync(
				places => places.Without(collection),
				scope.ServiceProvider.GetRequiredService<IDispatcher>(),
				CancellationToken.None).ConfigureAwait(false);
		}
		catch (ObjectDisposedException)
		{
			// The process saw the collection go and ended meanwhile; the place lingers.
		}
	}

	internal async Task KeepThePlacesAsync(
		Func<WindowPlaces, WindowPlaces> change,
		IDispatcher dispatcher,
		CancellationToken cancellationToken)
	{
		await _keeping.WaitAsync(cancellationToken).ConfigureAwait(false);

		try
		{
			WindowPlaces places = await dispatcher.QueryAsync(
				new GetDesktopSettingsSection<WindowPlaces>(),
				cancellationToken).ConfigureAwait(false);
			// The cache is updated even when nothing changed, so _places follows what is stored.
			WindowPlaces changed = change(places);
			lock (_gate)
			{
				_places = changed;
			}
			// An unchanged set of places is not written back.
			if (changed == places)
			{
				return;
			}

			await dispatcher.SendAsync(
				new SaveDesktopSettingsSection<WindowPlaces>(changed),
				cancellationToken).ConfigureAwait(false);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
			or ObjectDisposedException)
		{
			// Keeping the places of the windows is not worth a crash; the next size a
			// window gets keeps it, and a restore without the place is the only loss.
		}
		finally
		{
			_keeping.Release();
		}
	}

	private sealed record Shown(IDesktopWindow Window, Guid? Collection);
}
