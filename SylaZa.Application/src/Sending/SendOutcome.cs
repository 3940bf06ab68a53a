using System;
using System.Collections.Generic;
using Jalronor.Sdk.Desktop.Files;
using SylaZa.Domain.Cookies;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Sending;

/// <summary>What one send leaves the application holding: a received answer (<see cref="Response"/>), a transport failure (<see cref="Failure"/>), or a body file that could not be sent (<see cref="RefusedFile"/>, with either <see cref="FileRefusal"/> or <see cref="FileChanged"/>).
/// <para>
/// <see cref="FileChanged"/> says a body file read for the send had changed by the time it was to go out: nothing was sent and no answer is held.
/// </para></summary>
public sealed record SendOutcome
{
	/// <summary>
	/// Only the factories below create an outcome, so exactly one of Response, Failure or
	/// RefusedFile is set.
	/// </summary>
	private SendOutcome() { }

	public ReceivedResponse Response { get; private init; }

	public SendFailure Failure { get; private init; }

	public string RefusedFile { get; private init; }

	public MachineFileRefusal? FileRefusal { get; private init; }

	public bool FileChanged { get; private init; }

	/// <summary>
	/// Starts empty and an init of null is stored as empty, so Cookies is never null.
	/// </summary>
	private readonly IReadOnlyList<CookiesReceived> _cookies = [];

	/// <summary>The cookies the answer delivered; an answer's own cookies take precedence over any set here.</summary>
	public IReadOnlyList<CookiesReceived> Cookies { get => Response?.Cookies ?? _cookies; init => _cookies = value ?? []; }

	public static SendOutcome Of(ReceivedResponse response)
	{
		ArgumentNullException.ThrowIfNull(response);
		return new SendOutcome { Response = response };
	}

	public static SendOutcome Of(SendFailure failure)
	{
		ArgumentNullException.ThrowIfNull(failure);
		return new SendOutcome { Failure = failure };
	}

	public static SendOutcome Of(string path, MachineFileRefusal refusal)
	{
		ArgumentNullException.ThrowIfNull(path);
		// Leaves FileChanged false; FileRefusal carries the reason instead.
		return new SendOutcome { RefusedFile = path, FileRefusal = refusal };
	}

	/// <summary>A body file that changed after it was read, so nothing was sent.</summary>
	public static SendOutcome OfAFileChanged(string path)
	{
		ArgumentNullException.ThrowIfNull(path);
		// FileRefusal stays null here; FileChanged alone marks this case.
		return new SendOutcome { RefusedFile = path, FileChanged = true };
	}
}
