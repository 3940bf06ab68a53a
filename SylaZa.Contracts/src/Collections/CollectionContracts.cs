namespace SylaZa.Contracts.Collections;

// The collection name bound, shared by the modal and the backend; a trimmed
// name longer than this is refused rather than stored truncated.
public static class CollectionNameLimits
{
    /// <summary>
    /// A trimmed name of exactly 60 characters is kept; one of 61 is refused as NameTooLong.
    /// </summary>
    public const int MaximumLength = 60;
}

public enum CollectionRefusal
{
    NameRequired = 0,
    NameTooLong = 1,
    NameTaken = 2,
    NotFound = 3,
}
