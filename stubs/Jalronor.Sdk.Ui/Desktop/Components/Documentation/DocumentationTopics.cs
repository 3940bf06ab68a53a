// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>One topic of an app's documentation.</summary>
public sealed class DocumentationTopic
{
    internal DocumentationTopic(string key) => Key = key;

    public string Key { get; }

    /// <summary>Whether the topic's pictures are captured from the app.</summary>
    public bool Captured { get; set; }

    /// <summary>The keys of the help topics the topic links to.</summary>
    public IReadOnlyList<string> Help { get; set; } = [];
}

/// <summary>Declares the topics of an app's documentation, in order.</summary>
public sealed class DocumentationBuilder
{
    private readonly List<DocumentationTopic> _topics = [];

    internal IReadOnlyList<DocumentationTopic> Topics => _topics;

    /// <summary>Declares the topic <paramref name="key"/>, as <paramref name="describe"/> sets it.</summary>
    public DocumentationBuilder Topic(string key, Action<DocumentationTopic> describe)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(describe);
        var topic = new DocumentationTopic(key);
        describe(topic);
        _topics.Add(topic);
        return this;
    }
}

/// <summary>An app's documentation topics, in order, with the type whose resources hold their words.</summary>
public sealed class DocumentationTopics
{
    internal DocumentationTopics(Type owner, IReadOnlyList<DocumentationTopic> topics)
    {
        Owner = owner;
        Topics = topics;
    }

    internal Type Owner { get; }

    internal IReadOnlyList<DocumentationTopic> Topics { get; }
}
