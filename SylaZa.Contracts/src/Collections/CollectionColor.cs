/*
 * Nine named colours, numbered 0 to 8 in declaration order.
 */
namespace SylaZa.Contracts.Collections;

public enum CollectionColor
{
    Amber,
    Rust,
    Olive,
    Grass,
    Ocean,
    Sky,
    Cobalt,
    Violet,
    Plum
}
