using SylaZa.Application.Assertions;
using SylaZa.Application.Extraction;
using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Application.Sending;
using SylaZa.Contracts.History;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.History;
using Jalronor.Sdk.Desktop.History;

namespace SylaZa.Application.History;

/// <summary>
/// The seam where the sdk's generic envelopes and the domain's row types meet their contract
/// shapes; nothing below it sees a <see cref="HistoryEntry{T}"/> as anything but its domain row.
/// </summary>
internal static class HistoryTranslation
{
    /// <summary>The listing envelope at the contract seam.</summary>
    /// <param name="entry">A listing envelope of the domain row.</param>
    public static HistoryEntry<SentSummary> ToContract(HistoryEntry<SentRequest> entry) => new()
    {
        Id = entry.Id,
        LastRun = entry.LastRun,
        Runs = entry.Runs,
        HasAttachment = entry.HasAttachment,
        Item = SummaryOf(entry.Item),
    };

    /// <summary>The shared head and the optional answer headline; a failed send names its reason.</summary>
    /// <param name="sent">The domain row.</param>
    public static SentSummary SummaryOf(SentRequest sent) => new()
    {
        RequestId = sent.Request.Id.Value,
        FolderId = sent.Request.Folder?.Value,
        Name = sent.Request.Name,
        Method = MethodTranslation.ToContract(sent.Request.Method),
        Url = sent.Request.Url,
        Address = sent.Address,
        StatusCode = sent.Response?.StatusCode,
        Failure = sent.Failure is null ? null : FailureTranslation.ToContract(sent.Failure).Reason,
        EnvironmentName = sent.EnvironmentName,
    };

    /// <summary>The whole entry, the draft and the body resolved, a past kept answer the exhibited shape.</summary>
    /// <param name="entry">The sdk envelope whose id and date are the history's.</param>
    /// <param name="body">The oversized body, or null when it rode inline or there is none.</param>
    /// <param name="bodies">The body disc the deferring answer resolves through.</param>
    public static SentEntry EntryOf(HistoryEntry<SentRequest> entry, byte[]? body, ResponseBodies bodies)
    {
        // The envelope holds the history id and last run date, while the row holds the request and
        // its answer.
        var sent = entry.Item;
        var draft = SentDraftTranslation.ToContract(sent.Request);
        // A send with no response is a failure, so its failure is translated; this relies on a
        // failed row always carrying one.
        var answer = sent.Response is null
            ? SendAnswer.Failed(FailureTranslation.ToContract(sent.Failure))
            : SendAnswer.Received(ResponseTranslation.Counted(
                ResponseTranslation.ToContract((sent.Response with { Body = body ?? [] }).ToReceived(), bodies, sent.Response.Id)
                    with
                {
                    // Assertions and extractions are replaced after the response translation, so
                    // the stored results of that past send are the ones shown.
                    Assertions = [.. sent.Response.Assertions.Select(AssertionTranslation.ToContract)],
                    Extractions = [.. sent.Response.Extractions.Select(ExtractionTranslation.ToContract)],
                }));
        // The send time is the envelope's last run, so a request sent several times shows its
        // latest send.
        return new SentEntry
        {
            Id = entry.Id,
            Summary = SummaryOf(sent),
            Draft = draft,
            Answer = answer,
            SentAt = entry.LastRun,
        };
    }
}
