/*
 * Wraps a collections store so that one reading of it runs on a thread-pool task, and each read or
 * update first waits for that reading to end. The reading starts on the first call to any of the
 * three store methods, not when the wrapper is built. Every caller then awaits the same task. Each
 * call is then passed on to the inner store unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// An <see cref="ISavedProjectsStore{T}"/> over the collections that starts a first reading of the
/// inner store in the background and awaits it before any reading or update is handed on to the
/// inner store.
/// </summary>
internal sealed class CollectionsReadInTheBackground :
  ISavedProjectsStore<CollectionDetails> {
  private readonly ISavedProjectsStore<CollectionDetails> _inner;
  private readonly Lazy<Task>                             _first;

  public CollectionsReadInTheBackground(ISavedProjectsStore<CollectionDetails> inner) {
    ArgumentNullException.ThrowIfNull(inner);
    _inner = inner;
    // Lazy's default thread-safe mode runs the delegate once even under concurrent first callers.
    // CancellationToken.None keeps one caller's cancellation from stopping the shared reading.
    _first = new Lazy<Task>(() => Task.Run(
      async () => await inner
        .ReadAsync(CancellationToken.None)
        .ConfigureAwait(false)));
  }

  public async ValueTask<SavedProjectsReading<CollectionDetails>> ReadAsync(
    CancellationToken cancellationToken
  ) {
    await FirstReadingAsync(cancellationToken).ConfigureAwait(false);
    // The result of the first reading is not kept here, so the inner store is asked again.
    return await _inner.ReadAsync(cancellationToken).ConfigureAwait(false);
  }

  public async ValueTask UpdateAsync(
    Func<IReadOnlyList<SavedProject<CollectionDetails>>, IReadOnlyList<SavedProject<CollectionDetails>>>
      change,
    CancellationToken cancellationToken
  ) {
    await FirstReadingAsync(cancellationToken).ConfigureAwait(false);
    await _inner.UpdateAsync(change, cancellationToken).ConfigureAwait(false);
  }

  public async ValueTask UpdateSoonAsync(
    Func<IReadOnlyList<SavedProject<CollectionDetails>>, IReadOnlyList<SavedProject<CollectionDetails>>>
      change,
    CancellationToken cancellationToken
  ) {
    await FirstReadingAsync(cancellationToken).ConfigureAwait(false);
    await _inner.UpdateSoonAsync(change, cancellationToken).ConfigureAwait(false);
  }

  public void Dispose() {
    if (_inner is IDisposable disposable) {
      disposable.Dispose();
    }
  }

  /// <summary>
  /// A store that is only IDisposable is disposed synchronously. Neither dispose method waits for a
  /// first reading still running.
  /// </summary>
  public async ValueTask DisposeAsync() {
    if (_inner is IAsyncDisposable asyncDisposable) {
      await asyncDisposable.DisposeAsync().ConfigureAwait(false);
    } else if (_inner is IDisposable disposable) {
      disposable.Dispose();
    }
  }

  private async Task FirstReadingAsync(CancellationToken cancellationToken) {
    try {
      // WaitAsync lets a cancelled caller stop waiting while the shared reading goes on. The
      // OperationCanceledException passes out, but any other failure of the first reading is
      // dropped.
      await _first.Value.WaitAsync(cancellationToken).ConfigureAwait(false);
    } catch (Exception exception) when (exception is not OperationCanceledException) {
      // The first reading settling in its own — the inner store answers either way.
    }
  }
}
