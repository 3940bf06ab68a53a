namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// One check of a request as it is kept on disk. Enumeration names are written in camel-case.
/// </summary>
internal sealed record AssertionRecord {
  /// <summary>
  /// A missing field reads as null, not false, so the reader can tell it from a written one.
  /// </summary>
  public bool?   Enabled   { get; init; }
  public string? Target    { get; init; }
  public string? Selector  { get; init; }
  public string? Operator  { get; init; }
  public string? Expected  { get; init; }
}
