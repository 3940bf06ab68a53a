using System;
using System.Collections.Generic;
using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Desktop.Ui.Components.Help;

namespace SylaZa.Ui.Components.Help;

/// <summary>
/// The keys renromex reads external links from, and the built-in topics those keys are filled with.
/// </summary>
public static class RenromexHelp
{
    /// <summary>
    /// The cookies link behind the request's cookie options.
    /// </summary>
    public const string Cookies = "renromex.cookies";

    /// <summary>
    /// The JSON Schema link behind a JSON body's schema check.
    /// </summary>
    public const string JsonSchema = "renromex.json-schema";

    /// <summary>
    /// The Postman collection format link, behind a Postman import.
    /// </summary>
    public const string ImportPostman = "renromex.import.postman";

    /// <summary>
    /// The Insomnia export format link, behind an Insomnia import.
    /// </summary>
    public const string ImportInsomnia = "renromex.import.insomnia";

    /// <summary>
    /// The HTTP Archive link, behind a HAR import.
    /// </summary>
    public const string ImportHar = "renromex.import.har";

    /// <summary>
    /// The OpenAPI link, behind an OpenAPI import.
    /// </summary>
    public const string ImportOpenApi = "renromex.import.openapi";

    /// <summary>
    /// The OpenAPI link, behind a collection's linked OpenAPI description.
    /// </summary>
    public const string OpenApiSync = "renromex.openapi-sync";

    /// <summary>
    /// The curl link, behind pasting a curl command into an empty collection.
    /// </summary>
    public const string ImportCurl = "renromex.import-curl";

    /// <summary>
    /// The export format link, behind exporting a collection.
    /// </summary>
    public const string Export = "renromex.export";

    /// <summary>
    /// Gets the keys the built-in topics are filled in under — what a host reads back as still
    /// unfilled.
    /// </summary>
    internal static IReadOnlySet<string> Keys { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        Cookies,
        JsonSchema,
        ImportPostman,
        ImportInsomnia,
        ImportHar,
        ImportOpenApi,
        OpenApiSync,
        ImportCurl,
        Export,
    };

    /// <summary>
    /// The import-format key read for a chosen file's format, or <c>null</c> for a format
    /// that carries no link.
    /// </summary>
    /// <param name="format">
    /// The chosen format.
    /// </param>
    public static string? OfImport(CollectionImportFormat format) =>
        format switch
        {
            CollectionImportFormat.PostmanV1 or CollectionImportFormat.PostmanV20 or CollectionImportFormat.PostmanV21
                or CollectionImportFormat.RenromexCollection or CollectionImportFormat.RenromexArchive => ImportPostman,
            CollectionImportFormat.InsomniaV4 or CollectionImportFormat.InsomniaV5 => ImportInsomnia,
            CollectionImportFormat.Har => ImportHar,
            CollectionImportFormat.Swagger20 or CollectionImportFormat.OpenApi30 or CollectionImportFormat.OpenApi31 => ImportOpenApi,
            _ => null,
        };

    /// <summary>
    /// The built-in topics under link keys the hosting shell has not filled in.
    /// </summary>
    /// <param name="topics">
    /// The topics to fill.
    /// </param>
    internal static void Register(HelpTopicsBuilder topics)
    {
        // The same link stands behind OpenApiSync as behind ImportOpenApi, and behind Export as
        // behind ImportPostman; each key can still be filled in apart by the host.
        topics
            .Add(Cookies, new Uri("https://developer.mozilla.org/en-US/docs/Web/HTTP/Guides/Cookies"))
            .Add(JsonSchema, new Uri("https://json-schema.org/understanding-json-schema"))
            .Add(ImportPostman, new Uri("https://schema.postman.com/"))
            .Add(ImportInsomnia, new Uri("https://developer.konghq.com/insomnia/"))
            .Add(ImportHar, new Uri("https://webperfwg.org/specs/HAR/Overview.html"))
            .Add(ImportOpenApi, new Uri("https://spec.openapis.org/oas/latest.html"))
            .Add(OpenApiSync, new Uri("https://spec.openapis.org/oas/latest.html"))
            .Add(ImportCurl, new Uri("https://curl.se/docs/manpage.html"))
            .Add(Export, new Uri("https://schema.postman.com/"));
    }
}
