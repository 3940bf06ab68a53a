namespace SylaZa.Contracts.Cookies;

/// <summary>
/// The answer to a cookie change: either the change was applied, or it was refused with a reason and
/// the index of the row that refused it.
/// </summary>
public sealed record CookiesChangeAnswer
{
    /// <summary>The vetoed change's own answer, or <c>null</c> when the change was applied.</summary>
    public CookieRefusal? Refusal { get; init; }

    /// <summary>
    /// 0-based index of the row whose processing refused the change — <c>null</c> when the change was applied.
    /// </summary>
    public int? RefusedAt { get; init; }

    /// <summary>Whether the change was applied.</summary>
    public bool Changed => Refusal is null;

    /// <summary>Change applied.</summary>
    public static CookiesChangeAnswer Done() => new();

    /// <summary>The vetoed change's own answer, from the row whose processing refused.</summary>
    public static CookiesChangeAnswer Refused(int at, CookieRefusal refusal) => new()
    {
        Refusal = refusal,
        RefusedAt = at,
    };
}
