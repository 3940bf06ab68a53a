/*
 * Holds one tree item with its level and an optional parent Guid.
 */
using SylaZa.Contracts.Requests;

namespace SylaZa.Ui.Components.Trees;

internal sealed record TreeRow(TreeItem Item, int Level, Guid? Parent);
