using System.Collections.ObjectModel;

namespace SylaZa.Domain.Requests;

/// <summary>
/// A read-only view over a list a body built for itself, so a caller that casts what a body hands
/// out cannot change the body through it.
/// </summary>
internal sealed class Reading<T>(IList<T> items) : ReadOnlyCollection<T>(items);
