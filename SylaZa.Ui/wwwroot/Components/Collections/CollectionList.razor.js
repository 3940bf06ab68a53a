// Keeps the active row of the collection list in view: Up and Down move the row, not the scroll.
import { rowsInView } from "../RowsInView.js";

export const { keep, show, release } = rowsInView(["ArrowUp", "ArrowDown"]);
