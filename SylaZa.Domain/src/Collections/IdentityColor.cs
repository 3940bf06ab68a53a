/*
 * Fixed palette of collection colors; declaration order breaks ties in color choice.
 */
namespace SylaZa.Domain.Collections;

public enum IdentityColor
{
    Amber,
    Rust,
    Olive,
    Grass,
    Ocean,
    Sky,
    Cobalt,
    Violet,
    Plum,
}
