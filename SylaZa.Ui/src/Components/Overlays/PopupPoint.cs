namespace SylaZa.Ui.Components.Overlays;

/// <summary>
/// Position for a popup.
/// </summary>
public readonly record struct PopupPoint(double X, double Y);
