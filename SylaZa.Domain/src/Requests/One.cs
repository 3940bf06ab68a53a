using System.Collections.ObjectModel;

namespace SylaZa.Domain.Requests;

/// <summary>A read-only list of exactly one item.</summary>
internal sealed class One<T>(T item) : ReadOnlyCollection<T>([item]);
