using SylaZa.Contracts.Extraction;
using SylaZa.Domain.Extraction;

namespace SylaZa.Application.Extraction;

/// <summary>
///     Maps the use boundary's extraction drafts onto the persisted domain shape and back, and the
///     domain's kept extractions onto the outcomes reported at the boundary. Origin - a wire concept -
///     maps onto the domain's source.
///     <para>
///     An environment scope maps to saving into the environment; any other scope maps to saving into
///     the collection.
///     </para>
/// </summary>
internal static class ExtractionTranslation {
    /// <summary>
    /// A list is materialised so later enumeration never reruns the source.
    /// </summary>
    public static IReadOnlyList<ResponseExtraction> ToDomain( IEnumerable<ExtractionDraft> drafts ) =>
        [
            ..drafts.Select( ToDomain )
        ];

    public static IReadOnlyList<ExtractionDraft> ToContract( IEnumerable<ResponseExtraction> extractions ) =>
        [
            ..extractions.Select( ToContract )
        ];

    /// <summary>
    /// Any scope other than ActiveEnvironment, including an undefined value, maps to Collection.
    /// </summary>
    public static ResponseExtraction ToDomain( ExtractionDraft draft ) => new() {
        Enabled = draft.Enabled,
        Source = ToDomain( draft.Origin ),
        Selector = draft.Selector,
        Expression = draft.Expression,
        Variable = draft.Variable,
        Destination = draft.Scope is ExtractionScope.ActiveEnvironment
            ? ExtractionDestination.ActiveEnvironment
            : ExtractionDestination.Collection
    };

    /// <summary>
    /// The reverse mapping; a destination other than ActiveEnvironment reads back as Collection, so
    /// unknown values round-trip to Collection.
    /// </summary>
    public static ExtractionDraft ToContract( ResponseExtraction extraction ) => new() {
        Enabled = extraction.Enabled,
        Origin = ToContract( extraction.Source ),
        Selector = extraction.Selector,
        Expression = extraction.Expression,
        Variable = extraction.Variable,
        Scope = extraction.Destination is ExtractionDestination.ActiveEnvironment
            ? ExtractionScope.ActiveEnvironment
            : ExtractionScope.Collection
    };

    /// <summary>
    /// Header is the fallback: an origin outside JsonBody, Status and TextBody, including an undefined value,
    /// becomes Header.
    /// </summary>
    public static ExtractionSource ToDomain( ExtractionOrigin origin ) => origin switch {
        ExtractionOrigin.JsonBody => ExtractionSource.JsonBody,
        ExtractionOrigin.Status => ExtractionSource.Status,
        ExtractionOrigin.TextBody => ExtractionSource.TextBody,
        _ => ExtractionSource.Header
    };

    /// <summary>
    /// Mirrors the origin mapping so JsonBody, Status and TextBody round-trip; anything else becomes Header.
    /// </summary>
    public static ExtractionOrigin ToContract( ExtractionSource source ) => source switch {
        ExtractionSource.JsonBody => ExtractionOrigin.JsonBody,
        ExtractionSource.Status => ExtractionOrigin.Status,
        ExtractionSource.TextBody => ExtractionOrigin.TextBody,
        _ => ExtractionOrigin.Header
    };

    /// <summary>
    /// An unsaved entry has no destination, so SavedIn falls to null instead of defaulting to a
    /// scope.
    /// </summary>
    public static ExtractionOutcome ToContract( KeptExtraction kept ) => new() {
        Extraction = ToContract( kept.Extraction ),
        Saved = kept.Saved,
        Value = kept.Value,
        Secret = kept.Secret,
        SavedIn = kept.SavedIn switch {
            ExtractionDestination.Collection => ExtractionScope.Collection,
            ExtractionDestination.ActiveEnvironment => ExtractionScope.ActiveEnvironment,
            _ => null
        },
        EnvironmentName = kept.EnvironmentName,
        Reason = kept.Failure is { } failure ? ToContract( failure ) : null
    };

    /// <summary>
    /// Failures without a contract counterpart, including undefined values, report NotSaved.
    /// </summary>
    public static ExtractionReason ToContract( ExtractionFailure failure ) => failure switch {
        ExtractionFailure.InvalidVariableName => ExtractionReason.InvalidVariableName,
        ExtractionFailure.BodyNotJson => ExtractionReason.BodyNotJson,
        ExtractionFailure.InvalidJsonPath => ExtractionReason.InvalidJsonPath,
        ExtractionFailure.PathNotFound => ExtractionReason.PathNotFound,
        ExtractionFailure.HeaderNotFound => ExtractionReason.HeaderNotFound,
        ExtractionFailure.InvalidExpression => ExtractionReason.InvalidExpression,
        ExtractionFailure.ExpressionNotMatched => ExtractionReason.ExpressionNotMatched,
        ExtractionFailure.ExpressionTimedOut => ExtractionReason.ExpressionTimedOut,
        ExtractionFailure.SecretRefused => ExtractionReason.SecretRefused,
        _ => ExtractionReason.NotSaved
    };
}
