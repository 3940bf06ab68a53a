// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Feedback;

/// <summary>What a banner tells.</summary>
public enum BannerKind
{
    Info,
    Warning,
    Error,
}

/// <summary>What a notification tells.</summary>
public enum NotificationKind
{
    Info,
    Warning,
    Error,
}

/// <summary>One notification of a stack.</summary>
public sealed record NotificationItem
{
    public required string Key { get; init; }
    public NotificationKind Kind { get; init; }
    public required string Title { get; init; }
    public string? Text { get; init; }
    public string? Message { get; init; }
    public IReadOnlyList<NotificationLink> Links { get; init; } = [];
}

/// <summary>A link a notification offers.</summary>
public sealed record NotificationLink
{
    public required string Label { get; init; }
    public EventCallback OnClick { get; init; }
}
