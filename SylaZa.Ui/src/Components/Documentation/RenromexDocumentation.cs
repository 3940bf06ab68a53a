/*
 * Holds the documentation topic ids as constants and registers them with a DocumentationBuilder in
 * one chained call. The constructor is private, so the type is used only through its constants and
 * the static Register method.
 */
using Jalronor.Sdk.Desktop.Ui.Components.Documentation;

namespace SylaZa.Ui.Components.Documentation;

/// <summary>
/// Renromex's topic ids.
/// </summary>
public sealed class RenromexDocumentation
{
    public const string Collections = "renromex.collections";
    public const string Environments = "renromex.environments";
    public const string Requests = "renromex.requests";
    public const string Assertions = "renromex.assertions";
    public const string Scripts = "renromex.scripts";
    public const string GraphQl = "renromex.graphql";
    public const string ImportAndExport = "renromex.import-and-export";

    private RenromexDocumentation()
    {
    }

    /// <summary>Registers Renromex's topics with the documentation builder.</summary>
    public static void Register(DocumentationBuilder documentation)
    {
        // A null builder throws before any topic is added, so registration never runs partway.
        ArgumentNullException.ThrowIfNull(documentation);

        // Every topic except ImportAndExport sets Captured. Assertions and ImportAndExport also
        // list help topic ids, written here as plain strings rather than constants of this class.
        documentation
            .Topic(Collections, topic => topic.Captured = true)
            .Topic(Environments, topic => topic.Captured = true)
            .Topic(Requests, topic => topic.Captured = true)
            .Topic(Assertions, topic =>
            {
                topic.Captured = true;
                topic.Help = ["renromex.json-schema"];
            })
            .Topic(Scripts, topic => topic.Captured = true)
            .Topic(GraphQl, topic => topic.Captured = true)
            .Topic(ImportAndExport, topic => topic.Help = [
                "renromex.import.postman",
                "renromex.import.insomnia",
                "renromex.import.har",
                "renromex.import.openapi",
                "renromex.openapi-sync",
                "renromex.import-curl",
                "renromex.export",
            ]);
    }
}
