/*
 * Fills path placeholders in a URL from name/value pairs in two modes. TryFill is for sending: it
 * fails on the first placeholder without a non-empty value, and otherwise escapes each value.
 * Written is for display: it inserts values unescaped and leaves unfilled placeholders as ":name".
 */
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Sending;

/// <summary>
/// URLへパス変数値を差し込む規則。
///   - 値は Uri.EscapeDataString でセグメント内向けにエンコード。
///   - 未指定(空)の残りプレースホルダは送信エラー。
/// </summary>
public static class PathSubstitution
{
    public static bool TryFill(
        string url,
        IEnumerable<PathValue> values,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? filled,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(false)] out Error? error)
    {
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(values);
        var known = new Dictionary<string, string>(StringComparer.Ordinal);
        // TryAdd keeps the first value given for a repeated name and ignores later duplicates.
        foreach (var value in values) known.TryAdd(value.Name, value.Value);

        // A name absent from the lookup counts the same as one with an empty value, so either one
        // yields the error.
        var blank = PathParameters.Read(url).FirstOrDefault(name => known.GetValueOrDefault(name, string.Empty).Length == 0);
        if (blank is not null)
        {
            filled = null;
            error = SendingErrors.EmptyPathParameter(blank);
            return false;
        }

        // The indexer follows the check above, which rejected any name Read found without a
        // non-empty value.
        filled = PathParameters.Replace(url, name => Uri.EscapeDataString(known[name]));
        error = null;
        return true;
    }

    /// <summary>
    /// 表示用: 未指定の部分を ":name" のまま残す。
    /// </summary>
    public static string Written(string url, IEnumerable<PathValue> values)
    {
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(values);
        var known = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var value in values) known.TryAdd(value.Name, value.Value);

        return PathParameters.Replace(url, name =>
        {
            var written = known.GetValueOrDefault(name, string.Empty);
            // Values are not escaped here, so "a b" displays as "a b" while TryFill sends "a%20b".
            return !string.IsNullOrEmpty(written) ? written : ":" + name;
        });
    }
}
