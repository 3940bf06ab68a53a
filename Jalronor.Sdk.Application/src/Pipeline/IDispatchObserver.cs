using System;

namespace Jalronor.Sdk.Application.Pipeline;

/// <summary>
/// Observes every dispatcher request, fired after the request has been accepted — the
/// application layer's announcement of a unit of work. Some observers (telemetry
/// counters, observability traps) resolve from the scope; they must not throw —
/// observation never disturbs the request pipeline. The dispatcher holds no knowledge
/// of any particular observer.
/// </summary>
public interface IDispatchObserver
{
    /// <summary>
    /// Receives the request type only, never the request itself, so observers cannot inspect
    /// payloads.
    /// </summary>
    void Dispatching(Type request);
}
