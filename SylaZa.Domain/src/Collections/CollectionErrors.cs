using SylaZa.Domain.Requests;

using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Collections;

/// <summary>
/// The domain <see cref="Error"/> values of Apiqs, together with the public constants of their codes.
/// </summary>
public static class CollectionErrors
{
    /// <summary>
    /// The <see cref="Error.Subjects">subject</see> of the failures about the name of a collection.
    /// </summary>
    public const string NameField = "name";

    /// <summary>
    /// These codes are public constants, so callers can match a failure without parsing its
    /// message. Renaming one breaks whatever is keyed to it.
    /// </summary>
    public const string NameRequiredCode = "renromex.collections.name_required";

    public const string NameTooLongCode = "renromex.collections.name_too_long";

    public const string NameTakenCode = "renromex.collections.name_taken";

    public const string NotFoundCode = "renromex.collections.not_found";

    /// <summary>
    /// The error that reports a name that is absent.
    /// </summary>
    public static Error NameRequired() => Name(
        NameRequiredCode,
        "The name of a collection is required.");

    /// <summary>
    /// The error that reports a name that is too long.
    /// </summary>
    public static Error NameTooLong() => Name(
        NameTooLongCode,
        $"The name of a collection has at most {CollectionName.MaximumLength} characters.");

    /// <summary>
    /// The error that reports a name another collection already has, case ignored.
    /// </summary>
    public static Error NameTaken() => Name(
        NameTakenCode,
        "Another collection already has this name.");

    /// <summary>
    /// The error that reports a collection that is not kept.
    /// </summary>
    public static Error NotFound() => new()
    {
        Code = NotFoundCode,
        Message = "The collection is not kept."
    };

    /// <summary>
    /// Both name failures carry NameField as their only subject, so they point at the same field.
    /// </summary>
    private static Error Name(string code, string message) => new()
    {
        Code = code,
        Message = message,
        Subjects = [NameField]
    };
}
