/*
 * Immutable name-value pair; the null! defaults leave both null unless initialized.
 */
namespace SylaZa.Infrastructure.Collections;

internal sealed record PathValueRecord
{
    public string Name { get; init; } = null!;
    public string Value { get; init; } = null!;
}
