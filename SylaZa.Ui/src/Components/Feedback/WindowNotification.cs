/*
 * Immutable records describe a window notification with an identifier, a kind, a required title
 * and optional text, plus an optional action button and link, each with a Blazor click callback.
 */
using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.AspNetCore.Components;

namespace SylaZa.Ui.Components.Feedback;

public sealed record WindowNotification
{
    public required Guid Id { get; init; }

    public required NotificationKind Kind { get; init; }

    public required string Title { get; init; }

    public string? Text { get; init; }

    public NotificationAction? Action { get; init; }

    public NotificationLink? Link { get; init; }
}

public sealed record NotificationAction
{
    public required string Label { get; init; }

    public bool Disabled { get; init; }

    /// <summary>
    /// OnClick is not required; if left unset it holds the default EventCallback, whose HasDelegate
    /// is false.
    /// </summary>
    public EventCallback OnClick { get; init; }
}

public sealed record NotificationLink
{
    public required string Label { get; init; }

    public EventCallback OnClick { get; init; }
}
