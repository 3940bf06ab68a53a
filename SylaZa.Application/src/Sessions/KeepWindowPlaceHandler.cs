using SylaZa.Domain.Sessions;

using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Sessions;

/// <summary>
/// Pencerenin yerini koleksiyonun kimliğiyle yer bilgilerine işler; kayıt
/// <see cref="OpenCollections.KeepThePlacesAsync"/> üzerinden yapılır.
/// </summary>
/// <param name="open">Açık koleksiyonlar.</param>
/// <param name="dispatcher">Kaydı ileten dağıtıcı.</param>
/// <see cref="KeepWindowPlace"/>
internal sealed class KeepWindowPlaceHandler(OpenCollections open, IDispatcher dispatcher) : ICommandHandler<KeepWindowPlace>
{
    /// <summary>
    /// Missing dependencies fail when the handler is built, not on the first window move.
    /// </summary>
    private readonly OpenCollections open = open ?? throw new ArgumentNullException(nameof(open));
    private readonly IDispatcher dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

    public Task HandleAsync(KeepWindowPlace command, CancellationToken cancellationToken)
    {
        // A null command throws here, before any saving starts.
        ArgumentNullException.ThrowIfNull(command);
        // The change is passed as a function of the current places rather than a finished value,
        // so KeepThePlacesAsync applies it to whatever places it holds and saves through the
        // dispatcher.
        return open.KeepThePlacesAsync(
            places => places.With(command.CollectionId, command.Bounds), dispatcher, cancellationToken);
    }
}
