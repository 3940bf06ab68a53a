namespace SylaZa.Contracts.Requests;

// How a multipart form-data row's value is held. Persisted as-is; never
// removed, renumbered, or reordered.
public enum MultipartRowKind
{
    /// <summary>
    /// Zero, so default(MultipartRowKind) is Text.
    /// </summary>
    Text = 0,
    File = 1,
}
