// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using System.Globalization;
using Jalronor.Sdk.Desktop.History;

namespace Jalronor.Sdk.Desktop.Ui.Components.History;

/// <summary>The words a history's days and times are shown in, in the reader's culture and time zone.</summary>
public sealed class RelativeTime(TimeProvider clock)
{
    /// <summary>"Today", "Yesterday" or the day's date.</summary>
    public string TitleOf<T>(HistoryListingDay<T> day)
    {
        ArgumentNullException.ThrowIfNull(day);
        return day.Kind switch
        {
            HistoryDayKind.Today => "Today",
            HistoryDayKind.Yesterday => "Yesterday",
            _ => day.Day.ToString("D", CultureInfo.CurrentCulture),
        };
    }

    /// <summary>The time of day the entry last ran; its day is the listing's title.</summary>
    public string TimeOf<T>(HistoryListingDay<T> day, HistoryEntry<T> entry)
    {
        ArgumentNullException.ThrowIfNull(day);
        ArgumentNullException.ThrowIfNull(entry);
        return Local(entry.LastRun).ToString("t", CultureInfo.CurrentCulture);
    }

    /// <summary>The full date and time of <paramref name="at"/>.</summary>
    public string Exact(DateTimeOffset at) => Local(at).ToString("F", CultureInfo.CurrentCulture);

    private DateTimeOffset Local(DateTimeOffset at) => TimeZoneInfo.ConvertTime(at, clock.LocalTimeZone);
}
