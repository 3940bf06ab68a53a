using SylaZa.Contracts.Sending;

namespace SylaZa.Contracts.Transfer;

/// <summary>
/// A request rendered as a curl command, with its effective address, each saying whether it holds
/// secrets; or, when the request could not be assembled, the refusal alone.
/// </summary>
public sealed record CurlCommand
{
    /// <summary>Why the request could not be assembled, or <c>null</c> when it was.</summary>
    public SendAnswer? Refused { get; init; }

    /// <summary>The curl command.</summary>
    public string Text { get; init; } = string.Empty;

    /// <summary>True when <see cref="Text"/> shows secret values.</summary>
    public bool TextHoldsSecrets { get; init; }

    /// <summary>The address the request goes to.</summary>
    public string Address { get; init; } = string.Empty;

    /// <summary>True when <see cref="Address"/> shows secret values.</summary>
    public bool AddressHoldsSecrets { get; init; }
}
