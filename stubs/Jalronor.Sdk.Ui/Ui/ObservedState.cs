// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui;

/// <summary>A value that tells its watchers (an ObservedRegion) when it is set.</summary>
public sealed class ObservedState<T>
{
    public ObservedState() { }
    public ObservedState(T? initial) => Value = initial;

    public T? Value { get; private set; }

    /// <summary>Raised after each Set, on the setter's thread.</summary>
    public event Action? Changed;

    public void Set(T? value)
    {
        Value = value;
        Changed?.Invoke();
    }

    /// <summary>Sets the value made from the one it has.</summary>
    public void Update(Func<T?, T?> change) => Set(change(Value));
}
