namespace Jalronor.Sdk.Application.UnitOfWork;

/// <summary>
/// The ambient unit of work — an ambient service scoped to the unit of work's service scope.
/// <see cref="Current"/> throws when read with no unit of work established.
/// </summary>
public interface IUnitOfWorkAccessor
{
    /// <summary>
    /// Reading with no unit of work established throws rather than returning null.
    /// </summary>
    IUnitOfWork Current { get; }
}
