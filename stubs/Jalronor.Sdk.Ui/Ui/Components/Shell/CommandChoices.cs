// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
using System.Collections;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>The choices a header command offers, in order, kept as one list.</summary>
public sealed class CommandChoices<T>(IEnumerable<T> choices) : IReadOnlyList<T>
{
    readonly T[] _choices = [.. choices];

    public T this[int index] => _choices[index];
    public int Count => _choices.Length;
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_choices).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _choices.GetEnumerator();
}
