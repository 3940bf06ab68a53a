using System;

namespace Jalronor.Sdk.Application.Requests;

/// <summary>The HTTP origin of the account being acted on.</summary>
public interface IRequestOrigin
{
    /// <summary>
    /// NoRequestOrigin is registered by default, so code may read this when no request is present.
    /// </summary>
    Uri Origin { get; }
}
