using System;
using System.Collections.Generic;

namespace SylaZa.Application.Sending;

/// <summary>The variables a run carries from one send to the next.</summary>
public sealed class RunVariables
{
	/// <summary>
	/// Names compare ordinally, so names differing only in case are separate variables.
	/// </summary>
	internal Dictionary<string, string> Values { get; } = new(StringComparer.Ordinal);
}
