using System.Globalization;
using Bogus;
using SylaZa.Application.Sending;

namespace SylaZa.Infrastructure.Sending;

/// <summary>
/// The fake values of the dynamic variables, made by Bogus from a generator seeded from the caller's random
/// source, so the same source yields the same values.
/// </summary>
public sealed class BogusFakeData : IFakeData
{
    public string ValueOf(string name, Random random)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(random);
        var fake = new Faker { Random = new Randomizer(random.Next()) };
        // The fake-data variables DynamicVariables asks for by their '$' name; the dates read as JavaScript's Date
        // prints one.
        return name switch
        {
            "$randomFirstName" => fake.Name.FirstName(),
            "$randomLastName" => fake.Name.LastName(),
            "$randomFullName" => fake.Name.FullName(),
            "$randomNamePrefix" => fake.Name.Prefix(),
            "$randomJobTitle" => fake.Name.JobTitle(),
            "$randomUserName" => fake.Internet.UserName(),
            "$randomPassword" => fake.Internet.Password(15),
            "$randomUrl" => fake.Internet.Url(),
            "$randomDomainName" => fake.Internet.DomainName(),
            "$randomIP" => fake.Internet.Ip(),
            "$randomIPV6" => fake.Internet.Ipv6(),
            "$randomMACAddress" => fake.Internet.Mac(),
            "$randomUserAgent" => fake.Internet.UserAgent(),
            "$randomStreetAddress" => fake.Address.StreetAddress(),
            "$randomCity" => fake.Address.City(),
            "$randomCountry" => fake.Address.Country(),
            "$randomCountryCode" => fake.Address.CountryCode(),
            "$randomLatitude" => fake.Address.Latitude().ToString("0.0000", CultureInfo.InvariantCulture),
            "$randomLongitude" => fake.Address.Longitude().ToString("0.0000", CultureInfo.InvariantCulture),
            "$randomPhoneNumber" => fake.Phone.PhoneNumber("###-###-####"),
            "$randomCompanyName" => fake.Company.CompanyName(),
            "$randomCatchPhrase" => fake.Company.CatchPhrase(),
            "$randomProductName" => fake.Commerce.ProductName(),
            "$randomPrice" => fake.Commerce.Price(),
            "$randomDepartment" => fake.Commerce.Department(),
            "$randomBankAccount" => fake.Finance.Account(),
            "$randomCreditCardMask" => fake.Random.ReplaceNumbers("####"),
            "$randomCurrencyCode" => fake.Finance.Currency().Code,
            "$randomDateFuture" => Dated(fake.Date.Future()),
            "$randomDatePast" => Dated(fake.Date.Past()),
            "$randomDateRecent" => Dated(fake.Date.Recent()),
            "$randomWeekday" => fake.Date.Weekday(),
            "$randomMonth" => fake.Date.Month(),
            "$randomWord" => fake.Lorem.Word(),
            "$randomWords" => string.Join(' ', fake.Lorem.Words()),
            "$randomLoremSentence" => fake.Lorem.Sentence(),
            "$randomLoremParagraph" => fake.Lorem.Paragraph(),
            "$randomColor" => fake.Commerce.Color(),
            "$randomHexColor" => fake.Internet.Color(),
            "$randomFileName" => fake.System.FileName(),
            "$randomMimeType" => fake.System.MimeType(),
            _ => throw new ArgumentOutOfRangeException(nameof(name), name, "No fake value goes by this name."),
        };
    }

    private static string Dated(DateTime date)
        => date.ToUniversalTime().ToString("ddd MMM dd yyyy HH:mm:ss 'GMT+0000 (Coordinated Universal Time)'", CultureInfo.InvariantCulture);
}
