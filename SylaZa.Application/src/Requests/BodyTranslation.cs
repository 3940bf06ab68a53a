/*
 * Converts request bodies in both directions between the wire BodyDraft and the domain
 * RequestBody, choosing by body type. Form rows go through RowTranslation. Multipart rows and
 * parts map one to one through the two private helpers at the end. A type with no listed case
 * becomes None either way.
 */
using SylaZa.Contracts.Requests;
using DomainBodyKind = SylaZa.Domain.Requests.RequestBodyKind;
using WireBodyType = SylaZa.Contracts.Requests.BodyType;

namespace SylaZa.Application.Requests;

internal static class BodyTranslation
{
    /// <summary>
    /// Reads only the draft field that matches Type and ignores the others. Form and Multipart rows
    /// are converted element by element.
    /// </summary>
    public static Domain.Requests.RequestBody ToDomain(BodyDraft draft)
        => draft.Type switch
        {
            WireBodyType.Json => Domain.Requests.RequestBody.Json(draft.Json),
            WireBodyType.Text => Domain.Requests.RequestBody.PlainText(draft.Text),
            WireBodyType.Form => Domain.Requests.RequestBody.Form(RowTranslation.ToDomain(draft.Form)),
            WireBodyType.Multipart => Domain.Requests.RequestBody.Multipart(draft.Multipart.Select(ToDomain)),
            WireBodyType.Binary => Domain.Requests.RequestBody.Binary(draft.BinaryPath, draft.BinaryContentType),
            WireBodyType.GraphQl => Domain.Requests.RequestBody.GraphQl(draft.GraphQlQuery, draft.GraphQlVariables),
            WireBodyType.Xml => Domain.Requests.RequestBody.Xml(draft.Xml),
            _ => Domain.Requests.RequestBody.None
        };

    /// <summary>
    /// Json, Text, GraphQl query and Xml all read body.Text, so the domain keeps one text slot and
    /// the kind decides which draft field receives it. The multipart list is a new list built by
    /// spreading the converted parts.
    /// </summary>
    public static BodyDraft ToContract(Domain.Requests.RequestBody body) => body.Kind switch
    {
        DomainBodyKind.Json => new BodyDraft { Type = WireBodyType.Json, Json = body.Text },
        DomainBodyKind.Text => new BodyDraft { Type = WireBodyType.Text, Text = body.Text },
        DomainBodyKind.Form => new BodyDraft { Type = WireBodyType.Form, Form = RowTranslation.ToContract(body.Fields) },
        DomainBodyKind.Multipart => new BodyDraft { Type = WireBodyType.Multipart, Multipart = [.. body.Parts.Select(ToContract)] },
        DomainBodyKind.Binary => new BodyDraft { Type = WireBodyType.Binary, BinaryPath = body.Path, BinaryContentType = body.ContentType },
        DomainBodyKind.GraphQl => new BodyDraft { Type = WireBodyType.GraphQl, GraphQlQuery = body.Text, GraphQlVariables = body.Variables },
        DomainBodyKind.Xml => new BodyDraft { Type = WireBodyType.Xml, Xml = body.Text },
        _ => BodyDraft.None
    };

    /// <summary>
    /// A row becomes a File part only when its kind is File; every other kind becomes Text. All
    /// other fields are copied unchanged.
    /// </summary>
    private static Domain.Requests.MultipartPart ToDomain(MultipartRow row)
        => new()
        {
            Name = row.Name,
            Value = row.Value,
            Enabled = row.Enabled,
            Kind = row.Kind == MultipartRowKind.File
                ? Domain.Requests.MultipartPartKind.File
                : Domain.Requests.MultipartPartKind.Text,
            ContentType = row.ContentType,
            Description = row.Description
        };

    /// <summary>
    /// Mirrors the row-to-part mapping: only File stays File, and anything else becomes Text.
    /// </summary>
    private static MultipartRow ToContract(Domain.Requests.MultipartPart part)
        => new()
        {
            Name = part.Name,
            Value = part.Value,
            Enabled = part.Enabled,
            Kind = part.Kind == Domain.Requests.MultipartPartKind.File
                ? MultipartRowKind.File
                : MultipartRowKind.Text,
            ContentType = part.ContentType,
            Description = part.Description
        };
}
