namespace SylaZa.Domain.Sending;

/// <summary>
/// One header line as it is sent or as it arrived: a name and its value. A header repeated on the
/// wire stays as repeated entries, and two entries are equal only when name and value match
/// ordinally.
/// </summary>
/// <param name="Name">The header's name, as written.</param>
/// <param name="Value">The header's value, as written.</param>
public sealed record HttpHeader(string Name, string Value);
