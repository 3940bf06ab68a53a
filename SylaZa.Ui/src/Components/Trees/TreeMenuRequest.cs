using System;
using SylaZa.Ui.Components.Overlays;

namespace SylaZa.Ui.Components.Trees;

/// <summary>
/// A request from a tree to open a menu for one of its rows.
/// </summary>
/// <param name="Item">
/// The row the menu was requested for, or <c>null</c> when no row applies.
/// </param>
/// <param name="Point">
/// The point the menu popover is anchored at, if any.
/// </param>
/// <param name="AnchorId">
/// The element id the popover is anchored to.
/// </param>
public sealed record TreeMenuRequest(Guid? Item, PopupPoint? Point, string AnchorId);
