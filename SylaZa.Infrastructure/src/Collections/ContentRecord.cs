namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// The contents of one collection as they are kept on disk. A field missing leaves the value at its
/// default.
/// </summary>
internal sealed record ContentRecord {
  /// <summary>
  /// Every member is nullable, so a missing array reads as null, not empty, and readers must handle
  /// both.
  /// </summary>
  public int?              Version             { get; init; }
  public FolderRecord[]?   Folders             { get; init; }
  public RequestRecord[]?  Requests            { get; init; }
  public EnvironmentRecord[]? Environments     { get; init; }
  public string?           ActiveEnvironmentId { get; init; }
  public SettingsRecord?   Settings            { get; init; }
  public SpecificationRecord? Specification    { get; init; }
}
