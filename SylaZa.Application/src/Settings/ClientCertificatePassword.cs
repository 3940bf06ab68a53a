/*
 * Holds a host's client-certificate password state; ToString shows only whether a password was
 * typed, so the typed text itself is left out.
 */
namespace SylaZa.Application.Settings;

public sealed record ClientCertificatePassword {
  public required string Host { get; init; }

  public required bool NeedsPassword { get; init; }

  public string? Password { get; init; }

  public string? KeptUnder { get; init; }

  public override string ToString() {
    return $"{nameof(ClientCertificatePassword)} {{ Host = {Host}, NeedsPassword = {NeedsPassword}, Typed = {Password is not null}, KeptUnder = {KeptUnder} }}";
  }
}
