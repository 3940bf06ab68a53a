namespace SylaZa.Domain.Sending;

/// <summary>What a received response's body is.</summary>
public enum BodyKind { Empty, Json, Text, Binary, Xml, Html, Image }
