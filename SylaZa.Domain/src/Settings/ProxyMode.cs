namespace SylaZa.Domain.Settings;

/// <summary>Which proxy, if any, requests are sent through.</summary>
public enum ProxyMode
{
    /// <summary>The machine's proxy setting.</summary>
    System,

    /// <summary>Connects to the origin directly, ignoring any proxy the machine has configured.</summary>
    None,

    /// <summary>A proxy given by address and port.</summary>
    Manual
}
