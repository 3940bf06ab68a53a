using SylaZa.Contracts.Sending;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Sending;

/// <summary>An attempt that never produced an answer, turned into the shape the screen reads: one of the words it may say, with the numbers it is shown beside it.</summary>
internal static class FailureTranslation
{
	/// <summary>
	/// Every failure kind maps one to one onto the screen's reason; a kind without its own case
	/// falls to Failed rather than throwing, so a newly added kind still reaches the screen as a
	/// generic failure.
	/// </summary>
	public static FailedAnswer ToContract(SendFailure failure) => new()
	{
		Reason = failure.Kind switch
		{
			SendFailureKind.HostNotFound => SendFailureReason.HostNotFound,
			SendFailureKind.ConnectionRefused => SendFailureReason.ConnectionRefused,
			SendFailureKind.TlsRejected => SendFailureReason.TlsRejected,
			SendFailureKind.Certificate => SendFailureReason.Certificate,
			SendFailureKind.TimedOut => SendFailureReason.TimedOut,
			SendFailureKind.Cancelled => SendFailureReason.Cancelled,
			SendFailureKind.Other when failure.RedirectLimit is not null => SendFailureReason.TooManyRedirects,
			SendFailureKind.ClientCertificate => SendFailureReason.ClientCertificate,
			SendFailureKind.Authority => SendFailureReason.Authority,
			SendFailureKind.Stalled => SendFailureReason.Stalled,
			_ => SendFailureReason.Other
		},
		Host = failure.Host,
		Port = failure.Port,
		Detail = failure.Reason,
		After = failure.After,
		Received = failure.Received,
		Message = failure.Message,
		RedirectLimit = failure.RedirectLimit,
		ClientCertificateRefusal = failure.ClientCertificateRefusal,
		File = failure.File,
		AuthorityRefusal = failure.AuthorityRefusal,
		RootUntrusted = failure.RootUntrusted,
		AuthoritiesOnly = failure.AuthoritiesOnly
	};
}
