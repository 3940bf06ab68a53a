using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace SylaZa.Domain.Sending;

/// <summary>
/// The variables whose value is generated on each use rather than looked up: a name starting with
/// <c>$</c>, optionally followed by an argument list. The first ones are worked out here from the clock
/// and the random source; the rest are fake data, asked of the fake-data source by their <c>$</c> name.
/// Three take arguments: <c>$randomInt(min,max)</c>, <c>$randomString(length)</c> and <c>$date(format)</c>.
/// </summary>
public static class DynamicVariables
{
    private const string Alphanumeric = "abcdefghijklmnopqrstuvwxyz0123456789";

    private const string KeyPrefix = "DynamicVariables_";

    /// <summary>The variables worked out here, by name; the argument list is null when none was written.</summary>
    private static readonly Dictionary<string, Func<TimeProvider, Random, string[]?, string?>> Generated = new(StringComparer.Ordinal)
    {
        ["$uuid"] = (_, random, arguments) => arguments is null ? GuidOf(random) : null,
        ["$guid"] = (_, random, arguments) => arguments is null ? GuidOf(random) : null,
        ["$timestamp"] = (clock, _, arguments) => arguments is null ? clock.GetUtcNow().ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture) : null,
        ["$timestampMs"] = (clock, _, arguments) => arguments is null ? clock.GetUtcNow().ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture) : null,
        ["$isoTimestamp"] = (clock, _, arguments) => arguments is null ? clock.GetUtcNow().UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture) : null,
        ["$randomInt"] = (_, random, arguments) => RandomInt(random, arguments),
        ["$randomAlphaNumeric"] = (_, random, arguments) => arguments is null ? Letters(random, 1) : null,
        ["$randomString"] = (_, random, arguments) => RandomString(random, arguments),
        ["$randomEmail"] = (_, random, arguments) => arguments is null ? Letters(random, 10) + "@example.com" : null,
        ["$randomBoolean"] = (_, random, arguments) => arguments is null ? (random.Next(2) == 1 ? "true" : "false") : null,
        ["$date"] = (clock, _, arguments) => Date(clock, arguments),
    };

    /// <summary>The fake-data variables, asked of the fake-data source, with their description keys.</summary>
    private static readonly (string Name, string Key)[] Faked =
    [
        ("$randomFirstName", "RandomFirstName"), ("$randomLastName", "RandomLastName"), ("$randomFullName", "RandomFullName"),
        ("$randomNamePrefix", "RandomNamePrefix"), ("$randomJobTitle", "RandomJobTitle"), ("$randomUserName", "RandomUserName"),
        ("$randomPassword", "RandomPassword"), ("$randomUrl", "RandomUrl"), ("$randomDomainName", "RandomDomainName"),
        ("$randomIP", "RandomIp"), ("$randomIPV6", "RandomIpv6"), ("$randomMACAddress", "RandomMacAddress"),
        ("$randomUserAgent", "RandomUserAgent"), ("$randomStreetAddress", "RandomStreetAddress"), ("$randomCity", "RandomCity"),
        ("$randomCountry", "RandomCountry"), ("$randomCountryCode", "RandomCountryCode"), ("$randomLatitude", "RandomLatitude"),
        ("$randomLongitude", "RandomLongitude"), ("$randomPhoneNumber", "RandomPhoneNumber"), ("$randomCompanyName", "RandomCompanyName"),
        ("$randomCatchPhrase", "RandomCatchPhrase"), ("$randomProductName", "RandomProductName"), ("$randomPrice", "RandomPrice"),
        ("$randomDepartment", "RandomDepartment"), ("$randomBankAccount", "RandomBankAccount"), ("$randomCreditCardMask", "RandomCreditCardMask"),
        ("$randomCurrencyCode", "RandomCurrencyCode"), ("$randomDateFuture", "RandomDateFuture"), ("$randomDatePast", "RandomDatePast"),
        ("$randomDateRecent", "RandomDateRecent"), ("$randomWeekday", "RandomWeekday"), ("$randomMonth", "RandomMonth"),
        ("$randomWord", "RandomWord"), ("$randomWords", "RandomWords"), ("$randomLoremSentence", "RandomLoremSentence"),
        ("$randomLoremParagraph", "RandomLoremParagraph"), ("$randomColor", "RandomColor"), ("$randomHexColor", "RandomHexColor"),
        ("$randomFileName", "RandomFileName"), ("$randomMimeType", "RandomMimeType"),
    ];

    /// <summary>Every dynamic variable, the worked-out ones first, in the order a menu lists them.</summary>
    public static IReadOnlyList<DynamicVariable> All { get; } =
    [
        .. Generated.Keys.Select(name => new DynamicVariable { Name = name, DescriptionKey = KeyPrefix + char.ToUpperInvariant(name[1]) + name[2..] }),
        .. Faked.Select(faked => new DynamicVariable { Name = faked.Name, DescriptionKey = KeyPrefix + faked.Key }),
    ];

    /// <summary>Whether a placeholder's name is a dynamic one, known or not: it starts with <c>$</c>.</summary>
    public static bool IsDynamic(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        return name.StartsWith('$');
    }

    /// <summary>
    /// A fresh value for the dynamic variable <paramref name="name"/> (with its argument list, if any).
    /// False for a name no dynamic variable has, for arguments the variable does not take, and for a
    /// fake-data variable when there is no <paramref name="fakeData"/> source.
    /// </summary>
    public static bool TryGenerate(
        string name,
        TimeProvider clock,
        Random random,
        Func<string, string>? fakeData,
        [NotNullWhen(true)] out string? value)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(random);
        var open = name.IndexOf('(', StringComparison.Ordinal);
        var bare = open < 0 ? name : name[..open];
        string[]? arguments = open < 0 || !name.EndsWith(')')
            ? null
            : [.. name[(open + 1)..^1].Split(',', StringSplitOptions.TrimEntries)];
        value = open >= 0 && arguments is null
            ? null
            : Generated.TryGetValue(bare, out var generate)
                ? generate(clock, random, arguments)
                : arguments is null && fakeData is not null && Faked.Any(faked => faked.Name == bare)
                    ? fakeData(bare)
                    : null;
        return value is not null;
    }

    private static string GuidOf(Random random)
    {
        // A version 4 GUID from the random source, so a seeded source repeats its GUIDs.
        Span<byte> bytes = stackalloc byte[16];
        random.NextBytes(bytes);
        bytes[7] = (byte)((bytes[7] & 0x0F) | 0x40);
        bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
        return new Guid(bytes).ToString("D");
    }

    private static string Letters(Random random, int length) =>
        string.Create(length, random, static (letters, source) =>
        {
            for (var index = 0; index < letters.Length; index++)
            {
                letters[index] = Alphanumeric[source.Next(Alphanumeric.Length)];
            }
        });

    /// <summary>From 0 to 1000, or from the first argument to the second, both included.</summary>
    private static string? RandomInt(Random random, string[]? arguments)
    {
        if (arguments is null)
        {
            return random.Next(0, 1001).ToString(CultureInfo.InvariantCulture);
        }

        return arguments is [var low, var high]
               && long.TryParse(low, NumberStyles.Integer, CultureInfo.InvariantCulture, out var minimum)
               && long.TryParse(high, NumberStyles.Integer, CultureInfo.InvariantCulture, out var maximum)
               && minimum <= maximum
            ? random.NextInt64(minimum, maximum == long.MaxValue ? maximum : maximum + 1).ToString(CultureInfo.InvariantCulture)
            : null;
    }

    /// <summary>Ten letters and digits, or as many as the argument says, from 1 to 1024.</summary>
    private static string? RandomString(Random random, string[]? arguments)
    {
        if (arguments is null)
        {
            return Letters(random, 10);
        }

        return arguments is [var written]
               && int.TryParse(written, NumberStyles.Integer, CultureInfo.InvariantCulture, out var length)
               && length is >= 1 and <= 1024
            ? Letters(random, length)
            : null;
    }

    /// <summary>Today's local date as yyyy-MM-dd, or in the format the argument writes.</summary>
    private static string? Date(TimeProvider clock, string[]? arguments)
    {
        var format = arguments switch
        {
            null => "yyyy-MM-dd",
            [{ Length: > 0 } written] => written.Trim('\'', '"'),
            _ => null,
        };
        if (format is null)
        {
            return null;
        }

        try
        {
            return clock.GetLocalNow().ToString(format, CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
