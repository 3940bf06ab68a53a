namespace SylaZa.Ui;

/// <summary>The address of a collection's screen, as its route declares it.</summary>
public static class CollectionAddress
{
    /// <summary>The address that shows the collection with the given id.</summary>
    public static string Of(Guid collection) => $"/collections/{collection}";
}
