// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Components.Help;

/// <summary>A help topic: the page a key's help is read on.</summary>
public sealed record HelpTopic(string Key, Uri Link);

/// <summary>Declares help topics.</summary>
public sealed class HelpTopicsBuilder
{
    private readonly List<HelpTopic> _topics = [];

    internal IReadOnlyList<HelpTopic> Topics => _topics;

    /// <summary>Declares that <paramref name="key"/>'s help is read at <paramref name="link"/>.</summary>
    public HelpTopicsBuilder Add(string key, Uri link)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(link);
        _topics.Add(new HelpTopic(key, link));
        return this;
    }
}

/// <summary>Opens the help topics declared, each in a new browser tab.</summary>
public sealed class HelpTopics(IEnumerable<HelpTopic> topics, IJSRuntime js)
{
    private readonly IReadOnlyList<HelpTopic> _topics = [.. topics];

    /// <summary>What opens <paramref name="key"/>'s help; nothing (no delegate) when no topic has that key.</summary>
    public EventCallback HelpFor(string key)
    {
        var topic = _topics.LastOrDefault(each => string.Equals(each.Key, key, StringComparison.Ordinal));
        return topic is null
            ? default
            : new EventCallback(null, (Func<Task>)(() => js.InvokeVoidAsync("open", topic.Link.AbsoluteUri, "_blank").AsTask()));
    }
}
