namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// One environment as it is kept on disk. A field missing leaves the value at its default.
/// </summary>
internal sealed record EnvironmentRecord {
  public string?           Id        { get; init; }
  public string?           Name      { get; init; }
  /// <summary>
  /// Null when the field is missing, unlike an empty array written out.
  /// </summary>
  public VariableRecord[]? Variables { get; init; }
}
