using System.Globalization;
using SylaZa.Contracts.Requests;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// The read-only method text. Outside the method column it shows the whole
/// word, cutting only a long unknown method; in the column a word longer than
/// <see cref="WholeLength"/> is abbreviated and the whole word is kept for a
/// screen reader.
/// </summary>
public sealed class RequestMethodText : ComponentBase
{
    /// <summary>The characters an unknown method keeps before it is cut with "…".</summary>
    public const int ShownLength = 6;

    /// <summary>The longest word the method column shows whole.</summary>
    public const int WholeLength = 4;

    /// <summary>The characters a longer word is abbreviated to in the method column.</summary>
    public const int AbbreviatedLength = 3;

    /// <summary>
    /// Names shorter than AbbreviatedLength are safe, because only a name longer than WholeLength
    /// (4) is sliced to 3 characters.
    /// </summary>
    [Parameter, EditorRequired] public required RequestMethod Method { get; set; }

    /// <summary>
    /// Shown in a list's method column: the box carries <c>data-column</c> and
    /// is sized to the word in characters.
    /// </summary>
    [Parameter] public bool Column { get; set; }

    /// <summary>
    /// The <c>data-method</c> mark: the name of a known method; an unknown one
    /// carries none.
    /// </summary>
    private static string? MethodOf(RequestMethod method) => method.IsKnown ? method.Name : null;

    /// <summary>
    /// The whole word; only an unknown method longer than
    /// <see cref="ShownLength"/> is cut to its first six characters and "…".
    /// </summary>
    private static string Shown(RequestMethod method) => IsCut(method) ? method.Name[..ShownLength] + "…" : method.Name;

    /// <summary>The whole word when the shown one is cut.</summary>
    private static string? TitleOf(RequestMethod method) => IsCut(method) ? method.Name : null;

    /// <summary>
    /// The inline custom property that sizes the box in characters.
    /// </summary>
    /// <remarks><c>InvariantCulture</c> is load-bearing: this number becomes CSS.</remarks>
    private static string CharactersOf(int characters) => string.Create(CultureInfo.InvariantCulture, $"--method-chars: {characters}");

    /// <summary>An unknown method longer than <see cref="ShownLength"/>.</summary>
    private static bool IsCut(RequestMethod method) => !method.IsKnown && method.Name.Length > ShownLength;

    /// <summary>
    /// A word longer than <see cref="WholeLength"/> ("DELETE", "OPTIONS"): the
    /// column shows its first three characters ("DEL", "OPT").
    /// </summary>
    private static bool IsAbbreviated(RequestMethod method) => method.Name.Length > WholeLength;

    /// <summary>
    /// An abbreviated word is hidden from a screen reader, which reads the
    /// whole word from a visually hidden span instead.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outside the column, only IsCut shortens the text. A long known method such as "OPTIONS"
        // is shown whole there, and a title is added only when the text is cut.
        if (!Column)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "request-method");
            builder.AddAttribute(2, "data-method", MethodOf(Method));
            builder.AddAttribute(3, "title", TitleOf(Method));
            builder.AddAttribute(4, "b-s50p6w6y3k");
            builder.AddContent(5, Shown(Method));
            builder.CloseElement();
            return;
        }
        // In the column the known/unknown test does not apply. An unknown "PROPFIND" shows "PRO"
        // here, not the "PROPFI…" it shows outside the column.
        if (IsAbbreviated(Method))
        {
            // Each branch uses its own sequence numbers, so switching between branches replaces
            // the element rather than patching it.
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "request-method");
            builder.AddAttribute(8, "data-method", MethodOf(Method));
            builder.AddAttribute(9, "data-column", "true");
            // The title always carries the whole word, because the visible text is always
            // shortened in this branch.
            builder.AddAttribute(10, "title", Method.Name);
            // The box is sized for the three visible characters, not the full name.
            builder.AddAttribute(11, "style", CharactersOf(AbbreviatedLength));
            builder.AddAttribute(12, "b-s50p6w6y3k");
            builder.OpenElement(13, "span");
            // The short form is hidden from screen readers so they do not read "DEL" next to
            // "DELETE".
            builder.AddAttribute(14, "aria-hidden", "true");
            builder.AddAttribute(15, "b-s50p6w6y3k");
            builder.AddContent(16, Method.Name[..AbbreviatedLength]);
            builder.CloseElement();
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "visually-hidden");
            builder.AddAttribute(19, "b-s50p6w6y3k");
            builder.AddContent(20, Method.Name);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "request-method");
        builder.AddAttribute(23, "data-method", MethodOf(Method));
        builder.AddAttribute(24, "data-column", "true");
        // A word of up to four characters is sized to its own length: "GET" gives 3 and "POST"
        // gives 4.
        builder.AddAttribute(25, "style", CharactersOf(Method.Name.Length));
        builder.AddAttribute(26, "b-s50p6w6y3k");
        builder.AddContent(27, Method.Name);
        builder.CloseElement();
    }
}
