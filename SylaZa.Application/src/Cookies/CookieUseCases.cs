using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Contracts.Cookies;
using SylaZa.Domain.Cookies;

namespace SylaZa.Application.Cookies;
//
// ОДИН пакет на коллекцию — `GetCookies` отдаёт таблицу вместе с флагом `Enabled`, `SaveCookies`
// заменяет её целиком. Просроченные записи читающий не получает.
//

/// <summary>Забрать таблицу cookie коллекции.</summary>
public sealed record GetCookies(Guid CollectionId) : IQuery<CollectionCookies>;

/// <summary>Читает таблицу и отбрасывает просроченное.</summary>
internal sealed class GetCookiesHandler(CookieJars jars, TimeProvider clock)
    : IQueryHandler<GetCookies, CollectionCookies>
{
    private readonly CookieJars _jars = jars ?? throw new ArgumentNullException(nameof(jars));
    private readonly TimeProvider _clock = clock ?? throw new ArgumentNullException(nameof(clock));

    public async Task<CollectionCookies> HandleAsync(GetCookies query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        CookieJar jar = await _jars.ReadAsync(new SavedProjectId(query.CollectionId), cancellationToken)
            .ConfigureAwait(false);
        DateTimeOffset now = _clock.GetUtcNow();
        // Expiry is judged against a single instant taken once, so the whole table is filtered
        // consistently; expired entries are left in the stored jar and are only hidden from this
        // reader.
        IReadOnlyList<CookieEntry> entries = [.. jar.Cookies.Where(c => !c.IsExpiredAt(now)).Select(CookieTranslation.ToContract)];

        // Enabled is passed through even when every entry was filtered out, so an empty list does
        // not mean the table is switched off.
        return new CollectionCookies { Enabled = jar.Enabled, Cookies = entries };
    }
}

/// <summary>
/// Сохранить таблицу ЦЕЛИКОМ — правка коллекции заменяет её как есть, включая `Enabled`.
/// </summary>
public sealed record SaveCookies(Guid CollectionId, CollectionCookies Cookies)
    : ICommand<CookiesChangeAnswer>;

/// <summary>
/// Replaces a collection's whole cookie table, including Enabled, after every entry has passed the
/// name and domain checks.
/// </summary>
internal sealed class SaveCookiesHandler(CookieJars jars, TimeProvider clock)
    : ICommandHandler<SaveCookies, CookiesChangeAnswer>
{
    private readonly CookieJars _jars = jars ?? throw new ArgumentNullException(nameof(jars));
    private readonly TimeProvider _clock = clock ?? throw new ArgumentNullException(nameof(clock));

    public async Task<CookiesChangeAnswer> HandleAsync(SaveCookies command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Cookies);

        // Проверяем ВСЕ записи ДО первой замены: плохая запись шестой не должна оставить цельную пятёрку.
        IReadOnlyList<CookieEntry> entries = command.Cookies.Cookies;
        // The first bad entry wins: the answer carries its index and only one refusal, and the
        // name check runs before the domain check for the same entry.
        for (int i = 0; i < entries.Count; i++)
        {
            if (!StoredCookie.IsValidName(entries[i].Name))
                return CookiesChangeAnswer.Refused(i, CookieRefusal.InvalidName);
            if (!StoredCookie.IsValidDomain(entries[i].Domain))
                return CookiesChangeAnswer.Refused(i, CookieRefusal.InvalidDomain);
        }

        DateTimeOffset now = _clock.GetUtcNow();
        // `AddTicks(i)` — у записей, разобранных в один момент, время создания всё равно идёт в порядке ввода.
        IReadOnlyList<StoredCookie> stored = [.. entries.Select((entry, i) => CookieTranslation.ToDomain(entry, now.AddTicks(i)))];
        var jar = new CookieJar { Enabled = command.Cookies.Enabled, Cookies = stored };
        // Only reached when every entry passed, so a refusal never changes the stored table; an
        // empty list replaces the table with no cookies.
        await _jars.ReplaceAsync(new SavedProjectId(command.CollectionId), jar, cancellationToken)
            .ConfigureAwait(false);

        return CookiesChangeAnswer.Done();
    }
}
