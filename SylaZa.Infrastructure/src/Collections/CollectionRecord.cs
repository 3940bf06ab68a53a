using System;

namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// One collection as it is kept on disk. A field missing leaves the value at its default.
/// </summary>
internal sealed record CollectionRecord {
  public string?         Id        { get; init; }
  public string?         Name      { get; init; }
  public string?         Color     { get; init; }
  /// <summary>
  /// A record without a creation time makes the whole earlier list unreadable.
  /// </summary>
  public DateTimeOffset? CreatedAt { get; init; }
}
