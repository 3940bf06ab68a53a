// Keeps the active row of the environments list in view: Up, Down, Home and End move the row, not the scroll.
import { rowsInView } from "../RowsInView.js";

export const { keep, show, release } = rowsInView(["ArrowUp", "ArrowDown", "Home", "End"]);
