namespace SylaZa.Domain.Assertions;

// Every assertion reads one thing of the exchange, selected when the assertion is set.
/// <summary>What an assertion reads of the exchange.</summary>
public enum AssertionTarget
{
    /// <summary>The numeric status code.</summary>
    Status,

    /// <summary>A response header, named by the assertion's selector.</summary>
    Header,

    /// <summary>
    /// Body targets are decided by Json, Xml, Text and Schema. Numeric accepts only Status and
    /// Duration and throws for the rest.
    /// </summary>
    JsonBody,
    JsonSchema,
    XmlBody,
    TextBody,

    /// <summary>The duration, in whole milliseconds.</summary>
    Duration
}
