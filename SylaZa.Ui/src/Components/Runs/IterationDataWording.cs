using System.Globalization;
using System.Linq;
using SylaZa.Contracts.Runs;
using Jalronor.Sdk.Desktop.Records;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// What one <see cref="IterationDataRefusal" />
/// says, for the answer that carries it.
///
/// The contract names the cause and no more: what a person reads, and what brand it reads
/// in, is this Ui's to say.
/// </summary>
public sealed class IterationDataWording
{
    private IStringLocalizer<IterationDataWording> Text { get; }

    public IterationDataWording(IStringLocalizer<IterationDataWording> text)
    {
        ArgumentNullException.ThrowIfNull(text);

        Text = text;
    }

    /// <summary>The message one refusal carries, in the culture this request runs in.</summary>
    public string Of(IterationDataRefusal refusal)
    {
        ArgumentNullException.ThrowIfNull(refusal);

        var (key, arguments) = Saying(refusal);

        // Fault arguments become their own localized text before formatting; every other argument
        // passes as it stands.
        return Text[key, arguments.Select(argument => argument is Fault fault
            ? FaultOf(fault.Of) : argument).ToArray()];
    }

    /// <summary>
    /// The key a refusal's message is written under, whatever the culture —
    /// the message above is the same refusal, said in whatever language was asked.
    /// </summary>
    public static string? KeyOf(IterationDataRefusal? refusal) =>
        refusal is null ? null : Saying(refusal).Key;

    /// <summary>The key one refusal's message is written under, and the arguments its text
    /// fills in.</summary>
    private static (string Key, object[] Arguments) Saying(IterationDataRefusal refusal) =>
        refusal.Reason switch
        {
            IterationDataRefusalReason.Denied =>
                ("IterationDataWording_Denied", []),
            IterationDataRefusalReason.Unavailable =>
                ("IterationDataWording_Unavailable", []),
            IterationDataRefusalReason.TooLarge =>
                ("IterationDataWording_TooLarge", [50L.ToString(CultureInfo.CurrentCulture)]),
            IterationDataRefusalReason.TooManyRows =>
                ("IterationDataWording_TooManyRows", [RunLimits.MaximumDataRows.ToString("N0", CultureInfo.CurrentCulture)]),
            IterationDataRefusalReason.Empty =>
                ("IterationDataWording_Empty", []),
            IterationDataRefusalReason.InvalidRecord =>
                ("IterationDataWording_InvalidRecord", [refusal.Line ?? 0, new Fault(refusal.Fault)]),
            IterationDataRefusalReason.NotAnObject =>
                ("IterationDataWording_NotAnObject", [refusal.Line ?? 0]),
            IterationDataRefusalReason.InvalidColumn =>
                ("IterationDataWording_InvalidColumn", [refusal.Column ?? string.Empty]),
            _ =>
                ("IterationDataWording_NotFound", []),
        };

    /// <summary>
    /// A null or unlisted fault reads as invalid JSON.
    /// </summary>
    private string FaultOf(RecordFileFault? fault) => fault switch
    {
        RecordFileFault.CellCount => Text["IterationDataWording_Fault_CellCount"],
        RecordFileFault.UnclosedQuote => Text["IterationDataWording_Fault_UnclosedQuote"],
        RecordFileFault.TooLarge => Text["IterationDataWording_Fault_TooLarge"],
        RecordFileFault.UnclosedList => Text["IterationDataWording_Fault_UnclosedList"],
        _ => Text["IterationDataWording_Fault_InvalidJson"],
    };

    /// <summary>
    /// Wraps the fault so Of can tell it apart from the other arguments and word it.
    /// </summary>
    private sealed record Fault(RecordFileFault? Of);
}
