using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Desktop.Windows;

namespace SylaZa.Application.Sessions;

/// <summary>
/// Açık bir koleksiyon penceresinin yerini saklar.
/// </summary>
/// <see cref="KeepWindowPlaceHandler"/>
[NotCountedAsFeature]
public sealed record KeepWindowPlace(Guid CollectionId, DesktopWindowBounds Bounds) : ICommand;
