using System.CommandLine;
using System.CommandLine.Help;
using System.CommandLine.Invocation;
using Microsoft.Extensions.Localization;

namespace SylaZa.Cli;

/// <summary>
/// Prints the help for a command with localized headings and descriptions, in place of the help
/// <c>System.CommandLine</c> would print.
/// </summary>
/// <remarks>
/// Lays a page out the same way <c>System.CommandLine</c> does: the description, the usage, then the arguments,
/// the options and the subcommands, each described in one column that lines up.
/// </remarks>
internal sealed class CommandLineHelp : SynchronousCommandLineAction
{
    /// <summary>What the help holds at the margin.</summary>
    private const string Indent = "  ";

    /// <summary>What keeps the column of descriptions apart from the labels.</summary>
    private const string Gutter = "  ";

    private readonly string _name;
    private readonly IStringLocalizer<RenromexCommandLine> _text;

    // Private so the only way to reach Action is Localize, which has the arguments to pass.
    private CommandLineHelp(string name, IStringLocalizer<RenromexCommandLine> text)
    {
        _name = name;
        _text = text;
    }

    /// <remarks>
    /// Localizes the descriptions of the root's help and version options and makes this help the help option's action.
    /// </remarks>
    public static void Localize(RootCommand root, string name, IStringLocalizer<RenromexCommandLine> text)
    {
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(text);

        foreach (Option option in root.Options)
        {
            switch (option)
            {
                case HelpOption help:
                    // Overrides default localisation.
                    help.Description = text["Cli_Help_Option"];
                    help.Action = new CommandLineHelp(name, text);
                    break;

                case VersionOption version:
                    version.Description = text["Cli_Version_Option"];
                    break;
            }
        }
    }

    public override bool ClearsParseErrors => true;

    /// <summary>
    /// Every section the page prints ends in a line break of its own, so joining them with one more
    /// leaves a blank line between each; a section with no rows is an empty string and is dropped
    /// before the join, so no two blank lines ever meet.
    /// </summary>
    public override int Invoke(ParseResult parseResult)
    {
        ArgumentNullException.ThrowIfNull(parseResult);

        Command command = parseResult.CommandResult.Command;
        TextWriter output = parseResult.InvocationConfiguration.Output;

        // The width the page fits: the terminal in a terminal; no width at all when it's redirected, so
        // a line is never broken there, whatever Console.WindowWidth would claim.
        int width = ReferenceEquals(output, Console.Out) && !Console.IsOutputRedirected
                            ? Math.Max(Console.WindowWidth, 40)
                            : int.MaxValue;

        var sections = new List<string>();

        if (!string.IsNullOrWhiteSpace(command.Description))
        {
            sections.Add(Section(_text["Cli_Help_Description"],
                                 [Indent + Wrapped(command.Description, width - Indent.Length, Indent)]));
        }

        sections.Add(Section(_text["Cli_Help_Usage"], [Usage(command)]));
        sections.Add(Columns(_text["Cli_Help_Arguments"],
                             from argument in command.Arguments where !argument.Hidden
                             select (Label(argument), argument.Description),
                             width));
        sections.Add(Columns(_text["Cli_Help_Options"],
                             from option in OptionsOf(command) select (Label(option), option.Description),
                             width));
        sections.Add(Columns(_text["Cli_Help_Commands"],
                             from sub in command.Subcommands where !sub.Hidden select (Label(sub), sub.Description),
                             width));

        output.Write(string.Join(Environment.NewLine, sections.Where(section => section.Length > 0)));
        return 0;
    }

    /// <summary>The way the command is used: each command from the root down with its arguments, then "[command]" and "[options]" as they apply.</summary>
    private string Usage(Command command)
    {
        var pieces = new List<string>();
        // Ancestors lists the nearest parent first, so reversing it puts the root first and the
        // command last, in the order they are typed.
        foreach (Command level in Ancestors(command).Reverse().Append(command))
        {
            pieces.Add(level is RootCommand ? _name : level.Name);
            pieces.AddRange(level.Arguments.Where(argument => !argument.Hidden).Select(Label));
        }

        if (command.Subcommands.Any(sub => !sub.Hidden))
        {
            pieces.Add(_text["Cli_Help_UsageCommand"]);
        }

        if (OptionsOf(command).Any())
        {
            pieces.Add(_text["Cli_Help_UsageOptions"]);
        }

        return Indent + string.Join(' ', pieces);
    }

    /// <summary>"title\n<c>  label  description</c> for each row", the descriptions aligned in one column.</summary>
    /// <remarks>Is nothing at all when there are no rows.</remarks>
    private static string Columns(string title, IEnumerable<(string Label, string Description)> rows, int width)
    {
        List<(string Label, string Description)> all = rows.ToList();
        if (all.Count == 0)
        {
            return string.Empty;
        }

        // Every label is padded to the longest one, so with an indent of 2 and a gutter of 2 a
        // longest label of 10 starts each description at column 14; continuation lines are
        // indented by that same 14 spaces.
        int labels = all.Max(row => row.Label.Length);
        string hanging = new(' ', Indent.Length + labels + Gutter.Length);

        IEnumerable<string> lines = all.Select(row =>
                                                  (Indent + row.Label.PadRight(labels) + Gutter +
                                                   Wrapped(row.Description ?? string.Empty,
                                                           width - hanging.Length,
                                                           hanging)).TrimEnd());

        return Section(title, lines);
    }

    private static string Section(string title, IEnumerable<string> lines)
    {
        var text = new System.Text.StringBuilder().AppendLine(title);
        foreach (string line in lines)
        {
            text.AppendLine(line);
        }

        return text.ToString();
    }

    /// <summary>
    /// <paramref name="text"/> broken at spaces into lines of at most <paramref name="width"/> (never less than 20),
    /// the lines after the first started with <paramref name="hanging"/>.
    /// </summary>
    private static string Wrapped(string text, int width, string hanging)
    {
        var lines = new List<string>();
        var line = new System.Text.StringBuilder();

        foreach (string word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // A word is only moved to a new line when the line already holds something, so a
            // single word longer than the width stays whole on a line of its own rather than being
            // cut.
            if (line.Length > 0 && line.Length + 1 + word.Length > Math.Max(width, 20))
            {
                lines.Add(line.ToString());
                line.Clear();
            }

            line.Append(line.Length > 0 ? " " : string.Empty).Append(word);
        }

        // The last line is added even when empty, so empty text gives one empty line rather than
        // nothing.
        lines.Add(line.ToString());

        return string.Join(Environment.NewLine + hanging, lines);
    }

    private static string Label(Argument argument) => "<" + (argument.HelpName ?? argument.Name) + ">";

    /// <summary>The option's spellings, shortest first and without those starting with '/', and the operand it takes.</summary>
    private static string Label(Option option)
    {
        // The name is appended because the aliases may not include it; Distinct removes it again
        // when they do.
        string flags = string.Join(", ",
                                   option.Aliases.Append(option.Name)
                                         .Where(name => !name.StartsWith('/'))
                                         .Distinct()
                                         .OrderBy(name => name.Length));

        // An option that takes no value, or has no help name, shows its spellings alone.
        return option.Arity.MaximumNumberOfValues > 0 && option.HelpName is { } operand
                   ? flags + " <" + operand + ">"
                   : flags;
    }

    /// <summary>The subcommand and the operands it declares of its own.</summary>
    private static string Label(Command command) =>
        string.Join(' ',
                    command.Arguments.Where(argument => !argument.Hidden)
                           .Select(Label)
                           .Prepend(command.Name));

    /// <summary>The options the command is given: its own, then the recursive ones of its ancestors, each at most once.</summary>
    private static IEnumerable<Option> OptionsOf(Command command)
        => command.Options.Concat(Ancestors(command).SelectMany(ancestor => ancestor.Options.Where(option => option.Recursive)))
                  .Where(option => !option.Hidden)
                  .Distinct();

    /// <summary>
    /// A command with several parents yields each of them and all their ancestors, so the same
    /// command can come back more than once; OptionsOf removes repeated options with Distinct.
    /// </summary>
    private static IEnumerable<Command> Ancestors(Command command)
    {
        foreach (Command parent in command.Parents.OfType<Command>())
        {
            yield return parent;
            foreach (Command ancestor in Ancestors(parent))
            {
                yield return ancestor;
            }
        }
    }
}
