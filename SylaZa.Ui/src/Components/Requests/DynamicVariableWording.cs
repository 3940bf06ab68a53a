/*
 * Turns a DynamicVariable into the localized text shown for it. The constructor takes an
 * IStringLocalizer and keeps it for the object's lifetime. DescriptionOf compares the variable's
 * Name against a fixed set of names, each paired with its own resource key. Any other name falls
 * back to the variable's own DescriptionKey. The localizer's result is a LocalizedString, which
 * converts implicitly to the string returned.
 */
using SylaZa.Domain.Sending;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// The words a dynamic variable wears for the person reading its menu:
/// a variable the editor explains keeps that explanation, and
/// one it does not still says something about what it does. Split out of the
/// suggestion panel so the source's component — which may not reference the
/// framework's base assembly — is never the component that spells the words.
/// </summary>
public sealed class DynamicVariableWording
{
    /// <summary>
    /// The localizer is the only dependency, and it is supplied from outside, so the resource keys
    /// below must exist in whatever resources back it.
    /// </summary>
    public DynamicVariableWording(IStringLocalizer<DynamicVariableWording> text)
    {
        // Rejecting null here makes a missing localizer fail at construction, not at the first
        // DescriptionOf call.
        ArgumentNullException.ThrowIfNull(text);
        Text = text;
    }

    /// <summary>
    /// This getter-only property is assigned once in the constructor and never replaced, so every
    /// lookup goes through the same localizer.
    /// </summary>
    private IStringLocalizer<DynamicVariableWording> Text { get; }

    /// <summary>The words one variable wears, by the variable's own name. A
    /// variable whose name is not one this build knows is described by its own
    /// description key.</summary>
    public string DescriptionOf(DynamicVariable variable)
    {
        // Checking first means a null variable throws ArgumentNullException naming the parameter,
        // rather than a NullReferenceException when Name is read.
        ArgumentNullException.ThrowIfNull(variable);

        // A string switch matches case-sensitively and by exact characters, so "$randomip" misses
        // its arm and falls to DescriptionKey. Keys cannot be built mechanically from names:
        // "$randomIP" maps to "DynamicVariables_RandomIp" and "$randomMACAddress" to
        // "DynamicVariables_RandomMacAddress". A new variable therefore needs both an arm here and
        // a matching resource entry, or it relies on its own DescriptionKey.
        return variable.Name switch
        {
            "$uuid" => Text["DynamicVariables_Uuid"],
            "$guid" => Text["DynamicVariables_Guid"],
            "$timestamp" => Text["DynamicVariables_Timestamp"],
            "$timestampMs" => Text["DynamicVariables_TimestampMs"],
            "$isoTimestamp" => Text["DynamicVariables_IsoTimestamp"],
            "$randomInt" => Text["DynamicVariables_RandomInt"],
            "$randomAlphaNumeric" => Text["DynamicVariables_RandomAlphaNumeric"],
            "$randomString" => Text["DynamicVariables_RandomString"],
            "$randomEmail" => Text["DynamicVariables_RandomEmail"],
            "$randomBoolean" => Text["DynamicVariables_RandomBoolean"],
            "$date" => Text["DynamicVariables_Date"],
            "$randomFirstName" => Text["DynamicVariables_RandomFirstName"],
            "$randomLastName" => Text["DynamicVariables_RandomLastName"],
            "$randomFullName" => Text["DynamicVariables_RandomFullName"],
            "$randomNamePrefix" => Text["DynamicVariables_RandomNamePrefix"],
            "$randomJobTitle" => Text["DynamicVariables_RandomJobTitle"],
            "$randomUserName" => Text["DynamicVariables_RandomUserName"],
            "$randomPassword" => Text["DynamicVariables_RandomPassword"],
            "$randomUrl" => Text["DynamicVariables_RandomUrl"],
            "$randomDomainName" => Text["DynamicVariables_RandomDomainName"],
            "$randomIP" => Text["DynamicVariables_RandomIp"],
            "$randomIPV6" => Text["DynamicVariables_RandomIpv6"],
            "$randomMACAddress" => Text["DynamicVariables_RandomMacAddress"],
            "$randomUserAgent" => Text["DynamicVariables_RandomUserAgent"],
            "$randomStreetAddress" => Text["DynamicVariables_RandomStreetAddress"],
            "$randomCity" => Text["DynamicVariables_RandomCity"],
            "$randomCountry" => Text["DynamicVariables_RandomCountry"],
            "$randomCountryCode" => Text["DynamicVariables_RandomCountryCode"],
            "$randomLatitude" => Text["DynamicVariables_RandomLatitude"],
            "$randomLongitude" => Text["DynamicVariables_RandomLongitude"],
            "$randomPhoneNumber" => Text["DynamicVariables_RandomPhoneNumber"],
            "$randomCompanyName" => Text["DynamicVariables_RandomCompanyName"],
            "$randomCatchPhrase" => Text["DynamicVariables_RandomCatchPhrase"],
            "$randomProductName" => Text["DynamicVariables_RandomProductName"],
            "$randomPrice" => Text["DynamicVariables_RandomPrice"],
            "$randomDepartment" => Text["DynamicVariables_RandomDepartment"],
            "$randomBankAccount" => Text["DynamicVariables_RandomBankAccount"],
            "$randomCreditCardMask" => Text["DynamicVariables_RandomCreditCardMask"],
            "$randomCurrencyCode" => Text["DynamicVariables_RandomCurrencyCode"],
            "$randomDateFuture" => Text["DynamicVariables_RandomDateFuture"],
            "$randomDatePast" => Text["DynamicVariables_RandomDatePast"],
            "$randomDateRecent" => Text["DynamicVariables_RandomDateRecent"],
            "$randomWeekday" => Text["DynamicVariables_RandomWeekday"],
            "$randomMonth" => Text["DynamicVariables_RandomMonth"],
            "$randomWord" => Text["DynamicVariables_RandomWord"],
            "$randomWords" => Text["DynamicVariables_RandomWords"],
            "$randomLoremSentence" => Text["DynamicVariables_RandomLoremSentence"],
            "$randomLoremParagraph" => Text["DynamicVariables_RandomLoremParagraph"],
            "$randomColor" => Text["DynamicVariables_RandomColor"],
            "$randomHexColor" => Text["DynamicVariables_RandomHexColor"],
            "$randomFileName" => Text["DynamicVariables_RandomFileName"],
            "$randomMimeType" => Text["DynamicVariables_RandomMimeType"],
            _ => Text[variable.DescriptionKey]
        };
    }
}
