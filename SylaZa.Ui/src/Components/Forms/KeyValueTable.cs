using Jalronor.Sdk.Ui.Components.Forms;
using SylaZa.Contracts.Requests;
using SylaZa.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Feedback;
using SylaZa.Ui.Primitives.Inputs;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Forms;

/// <summary>
/// A list of name/value rows bound through <see cref="Rows"/> and <see cref="RowsChanged"/>,
/// with a blank row at the end that becomes a new row as soon as it is typed into.
/// </summary>
/// <remarks>
/// <para>
/// With <see cref="Toggles"/> set, every row leads with a checkbox that includes or
/// excludes it; without it, the table has no such column.
/// </para>
/// <para>
/// Setting <see cref="SecretLabel"/> adds a column with a per-row secret checkbox that
/// masks the row's value.
/// </para>
/// </remarks>
public sealed class KeyValueTable : ComponentBase
{
	/// <summary>
	/// Name fields by row index, filled as rows render, read by FocusFirstInvalidAsync.
	/// </summary>
	private readonly Dictionary<int, TextField> _names = [];

	/// <summary>The rows, in order, as the caller's copy. Never mutated in place.</summary>
	[Parameter, EditorRequired]
	public required IReadOnlyList<KeyValueRow> Rows { get; set; }

	[Parameter]
	public EventCallback<IReadOnlyList<KeyValueRow>> RowsChanged { get; set; }

	/// <summary>The table's accessible name.</summary>
	[Parameter, EditorRequired]
	public required string Label { get; set; }

	/// <summary>
	/// Whether to render the leading checkbox that includes or excludes a row.
	/// </summary>
	[Parameter]
	public bool Toggles { get; set; } = true;

	/// <summary>The name's validation message; <see langword="null"/> when it is valid.</summary>
	[Parameter]
	public Func<string, string>? NameError { get; set; }

	/// <summary>Help text shown under a row's value, by its name; <see langword="null"/> for none.</summary>
	[Parameter]
	public Func<string, string>? HintOf { get; set; }

	/// <summary>
	/// The heading of the per-row secret checkbox column, or <see langword="null"/>
	/// for tables that are not masked. Setting it widens the table by one column.
	/// </summary>
	[Parameter]
	public string? SecretLabel { get; set; }

	[Inject]
	private IStringLocalizer<KeyValueTable> Text { get; set; } = null!;

	/// <summary>Focuses the name of the first row whose name is rejected.</summary>
	/// <returns>
	/// A task that completes once that name is focused—immediately, when no check is
	/// registered or nothing is rejected.
	/// </returns>
	public async ValueTask FocusFirstInvalidAsync()
	{
		// With no check registered no name can be rejected, so nothing is focused.
		if (NameError is null)
		{
			return;
		}

		for (var at = 0; at < Rows.Count; at++)
		{
			// _names is keyed by row position, so field belongs to the row now shown at index at;
			// a row without a captured field is passed over and the search moves on.
			if (NameError(Rows[at].Name) is not null && _names.TryGetValue(at, out var field))
			{
				await field.FocusAsync();
				return;
			}
		}
	}

	/// <summary>
	/// The header row. The checkbox column is a sizing track with no header: its every
	/// cell would repeat the same word, which helps nobody navigating by header.
	/// </summary>
	private IReadOnlyList<string> Columns
	{
		get
		{
			// The order here must match the cell order in BuildRenderTree: toggle, name, value,
			// secret, remove. For example, with Toggles on and SecretLabel set there are five
			// columns; with both off, three.
			IReadOnlyList<string> columns =
			[
				.. Toggles ? new[] { string.Empty } : [],
				Text["KeyValueTable_Name"].Value,
				Text["KeyValueTable_Value"].Value,
				.. SecretLabel is not null ? new[] { SecretLabel } : [],
				string.Empty,
			];
			return columns;
		}
	}

	/// <summary>
	/// An empty name gets its own wording so the hidden checkbox label never refers to a blank
	/// name.
	/// </summary>
	private string IncludeLabel(string name) => name.Length > 0
		? Text["KeyValueTable_Include", name].Value
		: Text["KeyValueTable_IncludeUnnamed"].Value;

	private string SecretOf(string name) => name.Length > 0
		? Text["KeyValueTable_Secret", name].Value
		: Text["KeyValueTable_SecretUnnamed"].Value;

	private Task ChangeAsync(int at, Func<KeyValueRow, KeyValueRow> change)
	{
		// Works on a copy, so Rows itself is never mutated; the caller sees the change only
		// through RowsChanged.
		var next = Rows.ToList();
		// An index equal to Rows.Count is the trailing blank row: the edit is applied to a fresh
		// enabled row that is appended, so typing into the blank row adds exactly one row.
		if (at < next.Count)
		{
			next[at] = change(next[at]);
		}
		else
		{
			var blank = new KeyValueRow { Name = string.Empty, Value = string.Empty, Enabled = true };
			next.Add(change(blank));
		}

		return RowsChanged.InvokeAsync(next);
	}

	private Task RemoveAsync(int at)
	{
		// Only rendered rows carry a remove button, so at is always below Rows.Count here.
		var next = Rows.ToList();
		next.RemoveAt(at);
		return RowsChanged.InvokeAsync(next);
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(sequence: 0, elementName: "div");
		// An off flag leaves null, which concatenates as nothing, so the class can hold extra
		// spaces but never a stray word.
		__builder.AddAttribute(sequence: 1, name: "class", value: "key-value-table " + (Toggles ? null : "key-value-table-untoggled") + " " + (SecretLabel is null ? null : "key-value-table-secret"));
		{
			__builder.OpenComponent<Ui.Components.Tables.Table>(sequence: 2);
			__builder.AddComponentParameter(sequence: 3, name: "Columns", value: RuntimeHelpers.TypeCheck((Columns)));
			__builder.AddComponentParameter(sequence: 4, name: "Label", value: RuntimeHelpers.TypeCheck((Label)));
			{
				__builder.AddAttribute(sequence: 5, name: "Body", value: (RenderFragment)((__builder2) =>
				{
					// Runs Rows.Count + 1 times: with an empty Rows the table still shows one
					// blank row.
					for (var row = 0; row <= Rows.Count; row++)
					{
						// The last iteration is the blank row. It renders through the same
						// branches as every other row (an edit there materialises a
						// KeyValueRow), which is what makes the trailing row type-in-and-go
						// rather than a button the user has to find.
						var at = row;
						KeyValueRow? r = at < Rows.Count ? Rows[at] : null;
						var name = r?.Name ?? string.Empty;
						// The blank row is never validated or hinted, so an empty table shows no
						// error before anything is typed.
						var invalid = r is null ? null : NameError?.Invoke(name);
						var hint = r is null ? null : HintOf?.Invoke(name);
						__builder2.OpenElement(sequence: 7, elementName: "tr");
						__builder2.AddAttribute(sequence: 8, name: "class", value: "key-value-row");
						__builder2.AddAttribute(sequence: 9, name: "data-row", value: at);
						__builder2.AddAttribute(sequence: 10, name: "data-state", value: r is null ? "new" : r.Enabled ? "on" : "off");
						// Keyed by position, not by row content, so removing row 1 of 3 makes the
						// row formerly at 2 reuse the elements keyed 1.
						__builder2.SetKey(value: at);
						if (Toggles)
						{
							__builder2.OpenElement(sequence: 11, elementName: "td");
							__builder2.AddAttribute(sequence: 12, name: "class", value: "key-value-cell key-value-toggle");
							// The blank row gets an empty cell rather than no cell, keeping every
							// row's cell count equal to the header's column count.
							if (r is not null)
							{
								__builder2.OpenComponent<Checkbox>(sequence: 13);
								__builder2.AddComponentParameter(sequence: 14, name: "Value", value: RuntimeHelpers.TypeCheck((r.Enabled)));
								__builder2.AddComponentParameter(sequence: 15, name: "ValueChanged", value: RuntimeHelpers.TypeCheck((EventCallback<bool>)(EventCallback.Factory.Create<bool>(this, on => ChangeAsync(at, current => current with { Enabled = on })))));
								__builder2.AddComponentParameter(sequence: 16, name: "Label", value: RuntimeHelpers.TypeCheck((IncludeLabel(name))));
								__builder2.AddComponentParameter(sequence: 17, name: "LabelHidden", value: RuntimeHelpers.TypeCheck((true)));
								__builder2.CloseComponent();
							}

							__builder2.CloseElement();
						}

						__builder2.OpenElement(sequence: 18, elementName: "td");
						__builder2.AddAttribute(sequence: 19, name: "class", value: "key-value-cell key-value-name");
						__builder2.OpenComponent<TextField>(sequence: 20);
						__builder2.AddComponentParameter(sequence: 21, name: "Value", value: RuntimeHelpers.TypeCheck((name)));
						__builder2.AddComponentParameter(sequence: 22, name: "ValueChanged", value: RuntimeHelpers.TypeCheck((EventCallback<string>)(EventCallback.Factory.Create<string>(this, typed => ChangeAsync(at, current => current with { Name = typed })))));
						__builder2.AddComponentParameter(sequence: 23, name: "Label", value: RuntimeHelpers.TypeCheck<string>(Text["KeyValueTable_Name"]));
						// Only the blank row shows a placeholder; on real rows the column header
						// already names the field.
						__builder2.AddComponentParameter(sequence: 24, name: "Placeholder", value: RuntimeHelpers.TypeCheck((r is null ? Text["KeyValueTable_Name"].Value : null)));
						__builder2.AddComponentParameter(sequence: 25, name: "Cell", value: RuntimeHelpers.TypeCheck((true)));
						__builder2.AddComponentParameter(sequence: 26, name: "Invalid", value: RuntimeHelpers.TypeCheck((invalid is not null)));
						__builder2.AddComponentParameter(sequence: 27, name: "Error", value: RuntimeHelpers.TypeCheck((invalid)));
						// Entries are overwritten by index but never removed, so after a removal
						// the highest index may still map to a field that is no longer rendered.
						__builder2.AddComponentReferenceCapture(sequence: 28, componentReferenceCaptureAction: (__value) => _names[at] = ((TextField)__value));
						__builder2.CloseComponent();
						__builder2.CloseElement();
						__builder2.AddMarkupContent(sequence: 29, markupContent: @"
                    ");
						__builder2.OpenElement(sequence: 30, elementName: "td");
						__builder2.AddAttribute(sequence: 31, name: "class", value: "key-value-cell key-value-value");
						__builder2.OpenElement(sequence: 32, elementName: "span");
						__builder2.AddAttribute(sequence: 33, name: "class", value: "key-value-value-line");
						__builder2.OpenComponent<TextField>(sequence: 34);
						__builder2.AddComponentParameter(sequence: 35, name: "Value", value: RuntimeHelpers.TypeCheck((r?.Value ?? string.Empty)));
						__builder2.AddComponentParameter(sequence: 36, name: "ValueChanged", value: RuntimeHelpers.TypeCheck((EventCallback<string>)(EventCallback.Factory.Create<string>(this, typed => ChangeAsync(at, current => current with { Value = typed })))));
						__builder2.AddComponentParameter(sequence: 37, name: "Label", value: RuntimeHelpers.TypeCheck<string>(Text["KeyValueTable_Value"]));
						__builder2.AddComponentParameter(sequence: 38, name: "Placeholder", value: RuntimeHelpers.TypeCheck((r is null ? Text["KeyValueTable_Value"].Value : null)));
						__builder2.AddComponentParameter(sequence: 39, name: "Cell", value: RuntimeHelpers.TypeCheck((true)));
						// The blank row is never masked, since it has no row to take Secret from.
						__builder2.AddComponentParameter(sequence: 40, name: "Masked", value: RuntimeHelpers.TypeCheck((r?.Secret ?? false)));
						__builder2.CloseComponent();
						if (hint is not null)
						{
							__builder2.OpenElement(sequence: 41, elementName: "span");
							__builder2.AddAttribute(sequence: 42, name: "class", value: "key-value-hint");
							__builder2.OpenComponent<Hint>(sequence: 43);
							__builder2.AddComponentParameter(sequence: 44, name: "Text", value: RuntimeHelpers.TypeCheck((hint)));
							__builder2.CloseComponent();
							__builder2.CloseElement();
						}

						__builder2.CloseElement();
						__builder2.CloseElement();
						if (SecretLabel is not null)
						{
							__builder2.OpenElement(sequence: 46, elementName: "td");
							__builder2.AddAttribute(sequence: 47, name: "class", value: "key-value-cell key-value-secret");
							if (r is not null)
							{
								__builder2.OpenComponent<Checkbox>(sequence: 48);
								__builder2.AddComponentParameter(sequence: 49, name: "Value", value: RuntimeHelpers.TypeCheck((r.Secret)));
								__builder2.AddComponentParameter(sequence: 50, name: "ValueChanged", value: RuntimeHelpers.TypeCheck((EventCallback<bool>)(EventCallback.Factory.Create<bool>(this, on => ChangeAsync(at, current => current with { Secret = on })))));
								__builder2.AddComponentParameter(sequence: 51, name: "Label", value: RuntimeHelpers.TypeCheck((SecretOf(name))));
								__builder2.AddComponentParameter(sequence: 52, name: "LabelHidden", value: RuntimeHelpers.TypeCheck((true)));
								__builder2.CloseComponent();
							}

							__builder2.CloseElement();
						}

						__builder2.OpenElement(sequence: 53, elementName: "td");
						__builder2.AddAttribute(sequence: 54, name: "class", value: "key-value-cell key-value-remove");
						if (r is not null)
						{
							__builder2.OpenComponent<ToolbarButton>(sequence: 55);
							__builder2.AddComponentParameter(sequence: 56, name: "Icon", value: "general/remove");
							__builder2.AddComponentParameter(sequence: 57, name: "Label", value: RuntimeHelpers.TypeCheck<string>(Text["KeyValueTable_Remove"]));
							__builder2.AddComponentParameter(sequence: 58, name: "OnClick", value: RuntimeHelpers.TypeCheck((EventCallback)(EventCallback.Factory.Create(this, () => RemoveAsync(at)))));
							__builder2.CloseComponent();
						}

						__builder2.CloseElement();
						__builder2.CloseElement();
					}
				}));
			}

			__builder.CloseComponent();
		}

		__builder.CloseElement();
	}
}
