using System.Text.Json.Serialization.Metadata;

using Jalronor.Sdk.Desktop.Settings;

namespace SylaZa.Application.Settings;

/// <summary>
/// Bir ayar bölümünü tanımlar: adı, JSON biçimi ve varsayılan değeri.
/// </summary>
/// <param name="Name">Bölümün künyesi — kaydedileceği isim.</param>
/// <param name="TypeInfo">Okunacak, kaynak üreteçle elde edilmiş JSON biçimi.</param>
/// <param name="Default">Okunamazsa ya da yoksa döndürülecek değer.</param>
internal sealed record SettingsSectionRead<T>(string Name, JsonTypeInfo<T> TypeInfo, T Default)
  : IDesktopSettingsSection<T>;
