// Puts the cursor in a text field with its text selected, so typing replaces it.
export function select(input) {
    if (!input) return;
    input.focus();
    input.select();
}
