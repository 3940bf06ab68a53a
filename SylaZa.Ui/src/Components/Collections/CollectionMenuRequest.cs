namespace SylaZa.Ui.Components.Collections;

using System;
using SylaZa.Ui.Components.Overlays;

/// <summary>Identifies a request to open the contextual menu for a specific collection node.</summary>
public sealed record CollectionMenuRequest(Guid Collection, PopupPoint? Point, string AnchorId);
