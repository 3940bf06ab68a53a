// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Console), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Lifetime;

namespace Jalronor.Sdk.Desktop.Console;

/// <summary>
/// The lifetime of a console app. Ctrl+C asks the close guards in turn, in the order they were
/// added; the first that answers false keeps the app running, and when every guard agrees, Ctrl+C
/// ends the process as it would without them. <see cref="Quit"/> ends the lifetime: the guards are
/// asked nothing more and Ctrl+C is left to the runtime again.
/// </summary>
public sealed class ConsoleDesktopLifetime : IDesktopLifetime, IDisposable
{
    private readonly object _gate = new();
    private readonly List<Func<DesktopEnding, CancellationToken, Task<bool>>> _guards = [];
    private readonly CancellationTokenSource _ended = new();
    private bool _listening;

    public ConsoleDesktopLifetime()
    {
        System.Console.CancelKeyPress += OnCancelKeyPress;
        _listening = true;
    }

    /// <summary>The code the app quit with, once <see cref="Quit"/> was called.</summary>
    public int? ExitCode { get; private set; }

    /// <summary>Adds a guard asked before the app ends; disposing the result removes it.</summary>
    public IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> guard)
    {
        ArgumentNullException.ThrowIfNull(guard);
        lock (_gate)
        {
            _guards.Add(guard);
        }
        return new Removal(this, guard);
    }

    /// <summary>Adds a guard that is not told of the lifetime ending meanwhile.</summary>
    public IDisposable AddCloseGuard(Func<DesktopEnding, Task<bool>> guard)
    {
        ArgumentNullException.ThrowIfNull(guard);
        return AddCloseGuard((ending, _) => guard(ending));
    }

    /// <summary>Ends the lifetime with the code the process returns.</summary>
    public void Quit(int code)
    {
        lock (_gate)
        {
            ExitCode ??= code;
            _guards.Clear();
        }
        StopListening();
        _ended.Cancel();
    }

    public void Dispose()
    {
        StopListening();
        lock (_gate)
        {
            _guards.Clear();
        }
        _ended.Cancel();
    }

    private void OnCancelKeyPress(object? sender, ConsoleCancelEventArgs e)
    {
        Func<DesktopEnding, CancellationToken, Task<bool>>[] guards;
        lock (_gate)
        {
            guards = [.. _guards];
        }

        // The event is raised off the main thread, so waiting for the guards here holds up only
        // the answer to this Ctrl+C.
        foreach (var guard in guards)
        {
            bool allowed;
            try
            {
                allowed = guard(DesktopEnding.Quit, _ended.Token).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                // The lifetime ended while the guard was asked.
                allowed = true;
            }
            if (!allowed)
            {
                e.Cancel = true;
                return;
            }
        }
    }

    private void StopListening()
    {
        lock (_gate)
        {
            if (!_listening)
            {
                return;
            }
            _listening = false;
        }
        System.Console.CancelKeyPress -= OnCancelKeyPress;
    }

    private void Remove(Func<DesktopEnding, CancellationToken, Task<bool>> guard)
    {
        lock (_gate)
        {
            _guards.Remove(guard);
        }
    }

    private sealed class Removal(ConsoleDesktopLifetime lifetime, Func<DesktopEnding, CancellationToken, Task<bool>> guard) : IDisposable
    {
        private int _done;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0)
            {
                lifetime.Remove(guard);
            }
        }
    }
}
