using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Application.Requests;

/// <summary>Works out what a method that was typed in means for where a request is sent.</summary>
public static class RequestMethods
{
    /// <summary>The method as the request spells it.</summary>
    public static RequestMethod Of(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Text that does not parse is kept just as it was typed, so an unknown method still has a
        // name.
        return HttpMethod.TryParse(text, out var method, out _)
            ? MethodTranslation.ToContract(method)
            : new RequestMethod { Name = text };
    }

    /// <summary>Why <paramref name="method"/> could not be sent as a method the request says of itself.</summary>
    public static MethodRefusal? RefusalOf(RequestMethod method)
    {
        ArgumentNullException.ThrowIfNull(method);
        // Null means the name parses as a method and nothing stops it.
        return HttpMethod.TryParse(method.Name, out _, out _)
            ? null
            : HttpMethod.IsToken(method.Name) ? MethodRefusal.TooLong : MethodRefusal.Invalid;
    }
}
