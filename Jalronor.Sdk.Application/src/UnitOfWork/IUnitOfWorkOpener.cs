namespace Jalronor.Sdk.Application.UnitOfWork;

/// <summary>
/// Opens the service scope for one unit of work and the commit participants run inside it,
/// yielding the scoped <see cref="IUnitOfWork"/>. Service scopes are application scopes; the
/// session beneath them is <c>ISessionParticipant</c>'s job, opened once with the execution.
/// Disposing the returned scope discards what ran in it.
/// </summary>
public interface IUnitOfWorkOpener
{
    /// <summary>
    /// Each call opens a new scope; the caller owns the result and must dispose it.
    /// </summary>
    IUnitOfWork Open();
}
