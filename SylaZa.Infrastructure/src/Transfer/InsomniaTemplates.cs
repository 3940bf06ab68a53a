using SylaZa.Application.Transfer;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Environments;
using System.Text.RegularExpressions;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Translation of Insomnia's nunjucks templates into the Renromex notation, one regular
/// expression at a time. References whose name is one of our variables are rewritten,
/// and the uuid and millisecond timestamp tags become their Renromex counterparts. Whatever
/// is not recognised is kept as written, and counted or described.
/// </summary>
internal sealed partial class InsomniaTemplates
{
    readonly List<UntranslatedTemplateTag> _untranslated = new();

    /// <summary>
    /// What is left behind by the translation, by reason: the references kept because
    /// their name is not one of our variables.
    /// </summary>
    public CollectionLeftOut LeftOut { get; } = new();

    /// <summary>The not recognised tags, in order, with where each one appeared.</summary>
    public IReadOnlyList<UntranslatedTemplateTag> Untranslated => _untranslated;

    /// <summary>
    /// Returns the value with its references rewritten in the notation of Renromex. A null or
    /// empty value gives the empty text.
    /// </summary>
    public string Converted(string text, string holder)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;

        // References are rewritten before tags, so a tag body never sees "{{" text this pass
        // produced; tags cannot contain braces matched here because the body excludes "{" and "}".
        string converted = AReference().Replace(text, reference =>
        {
            string written = reference.Groups[1].Value;

            // The "_." prefix refers to the file's root object; it is dropped here.
            string name = written.StartsWith("_.", StringComparison.Ordinal) ? written[2..] : written;

            // A name that is not valid for Renromex, such as "a b" or "x.y" left after the prefix,
            // keeps its original text and is counted once per occurrence.
            if (Variable.IsValidName(name)) return "{{" + name + "}}";

            LeftOut.Add(CollectionImportOmissionKind.UnconvertedReferences, 1);
            return reference.Value;
        });

        return ATag().Replace(converted, tag =>
        {
            string body = tag.Groups[1].Value;

            // Both "uuid" alone and "uuid 'v4'" or "uuid \"v4\"" match; the backreference requires
            // the closing quote to be the opening one.
            if (AUuid().IsMatch(body)) return "{{$uuid}}";

            if (TheMillis().IsMatch(body)) return "{{$timestampMs}}";

            // Holder records where the tag appeared; duplicates are listed each time they occur.
            _untranslated.Add(new UntranslatedTemplateTag { Holder = holder, Tag = tag.Value });
            return tag.Value;
        });
    }

    /// <summary>
    /// Lazy capture with trimmed spaces: "{{ _.host }}" yields "_.host", and nested braces never
    /// match.
    /// </summary>
    [GeneratedRegex(@"\{\{\s*([^{}]*?)\s*\}\}", RegexOptions.CultureInvariant)]
    private static partial Regex AReference();

    /// <summary>
    /// Singleline lets a tag span lines; the lazy body stops at the first "%}".
    /// </summary>
    [GeneratedRegex(@"\{%\s*(.*?)\s*%\}", RegexOptions.Singleline | RegexOptions.CultureInvariant)]
    private static partial Regex ATag();

    [GeneratedRegex(@"^uuid(\s+(['""])v4\2)?$", RegexOptions.CultureInvariant)]
    private static partial Regex AUuid();

    [GeneratedRegex(@"^now\s+(['""])millis\1$", RegexOptions.CultureInvariant)]
    private static partial Regex TheMillis();
}
