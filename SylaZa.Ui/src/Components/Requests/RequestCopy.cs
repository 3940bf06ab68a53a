namespace SylaZa.Ui.Components.Requests;

/// <summary>How a request is copied from the copy-as menu.</summary>
public enum RequestCopy
{
    /// <summary>As a cURL command, secrets and all.</summary>
    Curl,

    /// <summary>As a cURL command with its secrets left out.</summary>
    CurlWithoutSecrets,

    /// <summary>Its address alone.</summary>
    Address,
}
