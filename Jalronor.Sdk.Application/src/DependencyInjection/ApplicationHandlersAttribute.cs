/*
 * Assembly-level hook: when AddApplication finds a subclass of this on an assembly, it calls
 * Register instead of reflection-scanning that assembly.
 */
using Microsoft.Extensions.DependencyInjection;

using System;
using System.ComponentModel;

namespace Jalronor.Sdk.Application.DependencyInjection;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public abstract class ApplicationHandlersAttribute : Attribute
{
    public abstract void Register(IServiceCollection services);
}
