namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// One extraction of a request as it is kept on disk. A field missing leaves the value at its default.
/// </summary>
internal sealed record ExtractionRecord {
  /// <summary>
  /// A missing field reads as null, not false, so whoever reads it picks the default.
  /// </summary>
  public bool?   Enabled      { get; init; }
  public string? Source       { get; init; }
  public string? Selector     { get; init; }
  public string? Expression   { get; init; }
  public string? Variable     { get; init; }
  public string? Destination  { get; init; }
}
