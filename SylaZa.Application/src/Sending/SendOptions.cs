/*
 * Holds the limits and connection settings for one send as an immutable record, whose defaults
 * apply to any property left out of the initializer.
 */
using System;
using System.Collections.Generic;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Application.Sending;

/// <summary>The settings one send runs under.</summary>
public sealed record SendOptions
{
	/// <summary>
	/// 10 * 1024 * 1024 is 10,485,760 bytes, and MaximumBodyBytes defaults to it.
	/// </summary>
	public const int DefaultMaximumBodyBytes = 10 * 1024 * 1024;

	public TimeSpan Timeout { get; init; } = TimeSpan.FromSeconds(30);

	public int MaximumBodyBytes { get; init; } = DefaultMaximumBodyBytes;

	/// <summary>
	/// Defaults to 1024 * 1024 * 1024, which is 1,073,741,824 bytes.
	/// </summary>
	public long MaximumStoredBodyBytes { get; init; } = 1024L * 1024 * 1024;

	public bool ValidateCertificates { get; init; } = true;

	public ProxySettings Proxy { get; init; } = new();

	/// <summary>
	/// It has no default, so it stays null unless set.
	/// </summary>
	public string ProxyPassword { get; init; }

	public bool FollowRedirects { get; init; } = true;

	public int MaximumRedirects { get; init; } = 10;

	public IReadOnlyList<HostClientCertificate> ClientCertificates { get; init; } = [];

	/// <summary>
	/// ToString shows only the count of its CaFiles.
	/// </summary>
	public ConnectionTls Authorities { get; init; } = ConnectionTls.OfTheSystem;

	/// <summary>Leaves the proxy password out.</summary>
	public override string ToString() =>
		$"{nameof(SendOptions)} {{ Timeout = {Timeout}, MaximumBodyBytes = {MaximumBodyBytes}, MaximumStoredBodyBytes = {MaximumStoredBodyBytes}, ValidateCertificates = {ValidateCertificates}, Proxy = {Proxy}, FollowRedirects = {FollowRedirects}, MaximumRedirects = {MaximumRedirects}, ClientCertificates = {ClientCertificates.Count}, Authorities = {Authorities.CaFiles.Count} }}";
}
