// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using System.Globalization;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>A project the person saved: its name, colour and the details of kind <typeparamref name="T"/>
/// shown in lists. Instances are not changed once made; a change makes a new one.</summary>
public sealed class SavedProject<T> : AggregateRoot<SavedProjectId>
    where T : class, ISavedProjectDetails
{
    public new required SavedProjectId Id
    {
        get => base.Id;
        init => base.Id = value;
    }

    public required SavedProjectName Name { get; init; }

    public required T Details { get; init; }

    /// <summary>The colour the person chose; null when none was (or it was muted).</summary>
    public IdentityColor? ChosenColor { get; init; }

    /// <summary>The colour the project is drawn in: the chosen one, else one worked out from its id, so that
    /// projects differ and each keeps its colour across restarts.</summary>
    public IdentityColor Color => ChosenColor
        ?? (IdentityColor)(Id.Value.ToByteArray().Sum(part => part) % Enum.GetValues<IdentityColor>().Length);

    /// <summary>When the project was first saved.</summary>
    public DateTimeOffset CreatedAt { get; init; }

    /// <summary>The first letters of the first two words of the name, or the first two of a one-word name, in upper case;
    /// a word's leading marks (brackets, quotes) are skipped.</summary>
    public string Initials
    {
        get
        {
            string[] spaced = Name.Value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            string[] words = [.. spaced.Select(word => word[word.TakeWhile(IsMark).Count()..]).Where(word => word.Length > 0)];
            words = words.Length > 0 ? words : spaced;
            string value = string.Join(' ', words);
            string letters = words.Length > 1
                ? First(words[0]) + First(words[1])
                : First(value) + First(value[First(value).Length..].TrimStart());
            return letters.ToUpperInvariant();

            static string First(string text) => text.Length == 0 ? string.Empty : StringInfo.GetNextTextElement(text);

            static bool IsMark(char letter) => !char.IsLetterOrDigit(letter) && !char.IsSurrogate(letter);
        }
    }

    public static SavedProject<T> Create(SavedProjectId id, SavedProjectName name, T details, DateTimeOffset createdAt)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(details);
        return new SavedProject<T> { Id = id, Name = name, Details = details, CreatedAt = createdAt };
    }

    /// <summary>This project with its details brought up to date.</summary>
    public SavedProject<T> WithDetails(T details) => With(details: details ?? throw new ArgumentNullException(nameof(details)));

    internal SavedProject<T> With(
        SavedProjectId? id = null, SavedProjectName? name = null, T? details = null, DateTimeOffset? createdAt = null) => new()
    {
        Id = id ?? Id,
        Name = name ?? Name,
        Details = details ?? Details,
        ChosenColor = ChosenColor,
        CreatedAt = createdAt ?? CreatedAt,
    };

    internal SavedProject<T> Recolored(IdentityColor? color) => new()
    {
        Id = Id,
        Name = Name,
        Details = Details,
        ChosenColor = color,
        CreatedAt = CreatedAt,
    };

    /// <summary>Raises <see cref="SavedProjectRemoved"/>, once the project was taken out of its store.</summary>
    internal void Removed() => Raise(new SavedProjectRemoved(Id));
}
