// Keeps the active row of a tree in view: the arrows move the row, not the scroll.
import { rowsInView } from "../RowsInView.js";

export const { keep, show, release } = rowsInView(["ArrowUp", "ArrowDown", "ArrowLeft", "ArrowRight"]);
