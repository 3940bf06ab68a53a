using SylaZa.Contracts.Collections;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Domain.Identifiers;
using ProjectColor = Jalronor.Sdk.Desktop.Projects.IdentityColor;

namespace SylaZa.Application.Collections;

/// <summary>The bounded language of the domain collections into that of the protocol.</summary>
internal static class CollectionTranslation
{
    /// <summary>How a collection leads into the strip — with the requests it keeps.</summary>
    public static CollectionSummary Summarized(Collection collection, int requests) => new()
    {
        Id = collection.Id.Value,
        Name = collection.Name.Value,
        Initials = collection.Initials,
        Color = collection.Color switch
        {
            IdentityColor.Amber => ProjectColor.Amber,
            IdentityColor.Rust => ProjectColor.Rust,
            IdentityColor.Olive => ProjectColor.Olive,
            IdentityColor.Grass => ProjectColor.Grass,
            IdentityColor.Ocean => ProjectColor.Ocean,
            IdentityColor.Sky => ProjectColor.Sky,
            IdentityColor.Cobalt => ProjectColor.Cobalt,
            IdentityColor.Violet => ProjectColor.Violet,
            IdentityColor.Plum => ProjectColor.Plum,
            _ => throw new ArgumentOutOfRangeException(nameof(collection), collection.Color, "The colour is not one of a collection."),
        },
        Requests = requests,
    };

    /// <summary>Which refusal of the domain an error code is.</summary>
    public static CollectionRefusal Refusal(Error error) => error.Code switch
    {
        "renromex.collections.name_required" => CollectionRefusal.NameRequired,
        "renromex.collections.name_too_long" => CollectionRefusal.NameTooLong,
        "renromex.collections.name_taken" => CollectionRefusal.NameTaken,
        "renromex.collections.not_found" => CollectionRefusal.NotFound,
        _ => throw new ArgumentOutOfRangeException(nameof(error), error.Code, "The error is not one of a collection."),
    };
}
