// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: the browser calls its fields need.

// Selects all the text of an input.
export function selectAll(input) {
    input?.focus();
    input?.select();
}
