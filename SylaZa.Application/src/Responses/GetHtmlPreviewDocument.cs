using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Responses;

/// <summary>One stored body as the <c>UTF-8</c>-encoded HTML document a preview shows.</summary>
/// <param name="BodyId">The answer's body.</param>
public sealed record GetHtmlPreviewDocument(Guid BodyId) : IQuery<HtmlPreviewDocument>;
