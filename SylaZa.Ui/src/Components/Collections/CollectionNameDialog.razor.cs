using SylaZa.Contracts.Collections;
using SylaZa.Domain.Collections;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Collections;

/// <summary>
/// Asks for a collection's name: a new one, starting from a suggestion, or a new name for one that
/// has a <see cref="Value"/>. The caller saves the name and hands back what was refused.
/// </summary>
public sealed partial class CollectionNameDialog : ComponentBase
{
    private string _written = string.Empty;
    private bool _blank;
    private bool _edited;

    /// <summary>The name the collection has, when it is being renamed.</summary>
    [Parameter] public string? Value { get; set; }

    /// <summary>The name a new collection starts with, such as what was searched for.</summary>
    [Parameter] public string? Suggestion { get; set; }

    /// <summary>True while the caller saves the name.</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>What the caller refused about the last name submitted.</summary>
    [Parameter] public CollectionRefusal? Refusal { get; set; }

    /// <summary>Raised with the name typed, once it is not blank.</summary>
    [Parameter] public EventCallback<string> OnSubmit { get; set; }

    /// <summary>Raised by Cancel and Escape.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    [Inject] private IStringLocalizer<CollectionNameDialog> Text { get; set; } = null!;

    private bool Renaming => Value is not null;

    /// <summary>
    /// The key of what is wrong: a blank name tried here first, else the caller's refusal of the name
    /// as it was submitted; nothing once the name is typed again.
    /// </summary>
    private string? RefusalKey => _blank ? "CollectionNameDialog_NameRequired" : _edited ? null : Refusal switch
    {
        CollectionRefusal.NameRequired => "CollectionNameDialog_NameRequired",
        CollectionRefusal.NameTooLong => "CollectionNameDialog_NameTooLong",
        CollectionRefusal.NameTaken => "CollectionNameDialog_NameTaken",
        CollectionRefusal.NotFound => "CollectionNameDialog_NotFound",
        _ => null,
    };

    /// <summary>Seeded once, so a later render does not write over what is typed.</summary>
    protected override void OnInitialized() => _written = Value ?? Suggestion ?? string.Empty;

    private void Write(string written)
    {
        _written = written;
        _blank = false;
        _edited = true;
    }

    private async Task SubmitAsync()
    {
        // Enter submits too, so the busy and blank guards stand here as well as on the button.
        if (Busy) return;
        if (string.IsNullOrWhiteSpace(_written))
        {
            _blank = true;
            return;
        }
        _edited = false;
        await OnSubmit.InvokeAsync(_written.Trim());
    }

    private Task CancelAsync() => OnCancel.InvokeAsync();
}
