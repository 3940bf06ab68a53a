namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// One folder of a collection as it is kept on disk. A field missing leaves the value at its default.
/// </summary>
internal sealed record FolderRecord {
  public string?         Id       { get; init; }
  public string?         Name     { get; init; }
  public string?         ParentId { get; init; }
  /// <summary>
  /// Null when missing, so a missing position and a written 0 can be told apart.
  /// </summary>
  public int?            Position { get; init; }
  public SettingsRecord? Settings { get; init; }
}
