using System;

namespace Jalronor.Sdk.Application.Commands;

/// <summary>
/// Marks a command so the dispatch metric does not count it toward the host's
/// "user features launched" signal. SDK-internal operations — an OIDC client
/// registering against its server during the login flow, the background sweep of
/// stored tokens — dispatch through the same bus as user-launched features but
/// aren't payload-bearing application operations; tagging them at the definition
/// keeps the host application's dispatch hook from having to filter by command
/// type at every call site.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class NotCountedAsFeatureAttribute : Attribute;
