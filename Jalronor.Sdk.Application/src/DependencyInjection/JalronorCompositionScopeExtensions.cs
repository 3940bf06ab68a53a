using Jalronor.Sdk.Application.Modules;
using Jalronor.Sdk.Composition;
using Jalronor.Sdk.Composition.DependencyInjection;
using Jalronor.Sdk.Composition.Modules;

using System;

namespace Jalronor.Sdk.Application.DependencyInjection;

/// <summary>Adds application-layer registrations to the host's Jalronor composition scope.</summary>
public static class JalronorCompositionScopeExtensions
{
    /// <summary>
    /// Declares application-layer registrations (request origin, after-commit effects, and
    /// assembly-provided handler/behaviour discovery) against the scope; the components are
    /// realised when the root service provider is built.
    /// </summary>
    public static TScope AddApplication<TScope>(
        this TScope scope,
        Action<ApplicationComposition> configure) where TScope : IJalronorCompositionScope
    {
        // Only declares the configuration; nothing is registered until the root provider is built.
        ModuleComposition.Declare(scope, configure);
        // Returns the same scope typed as TScope so calls on the concrete scope can keep chaining.
        return scope;
    }
}
