namespace Jalronor.Sdk.Application.Dispatching;

/// <summary>
/// Represents an exception that is thrown when a handler is not found for the specified type.
/// </summary>
public sealed class HandlerNotFoundException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HandlerNotFoundException"/> class.
    /// </summary>
    /// <param name="handlerType">The type of the handler that was not found.</param>
    public HandlerNotFoundException(Type handlerType)
        : base($"No handler of type '{handlerType}' is registered.")
    {
        // Kept as a property so callers can tell which handler was missing without parsing the
        // message.
        HandlerType = handlerType;
    }

    /// <summary>
    /// Gets the type of the handler that was not found.
    /// </summary>
    public Type HandlerType { get; }
}
