using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Sending;
using SylaZa.Domain.Transfer;

namespace SylaZa.Application.Sending;

/// <summary>
/// The outcome of assembling one draft — the request to send together
/// with the material redaction and the curl render need, or the refusal that
/// stopped it.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Of"/> yields the `OutgoingRequest` with the draft, and
/// <see cref="Refusal"/> yields only the refusal with the draft. The basic-auth
/// credential, the secret list and the mask for those secrets attach through
/// their init accessors.
/// </para>
/// </remarks>
internal sealed record AssembledRequest
{
    /// <summary>
    /// Only the factories set Request or Refused, so a caller using this constructor directly gets
    /// neither; Draft is still required by the compiler.
    /// </summary>
    public AssembledRequest()
    {
    }

    /// <summary>
    /// What to send — the pipeline input. `null` when the assembly refused —
    /// see <see cref="Refused"/>.
    /// </summary>
    public OutgoingRequest? Request { get; private init; }

    /// <summary>
    /// The refusal answer when the assembly stopped before the wire;
    /// `null` when the assembly succeeded.
    /// </summary>
    public SendAnswer? Refused { get; private init; }

    /// <summary>
    /// The draft the request was assembled from — present on success and on a
    /// refusal.
    /// </summary>
    public required RequestDraft Draft { get; init; }

    /// <summary>
    /// The basic-auth credential, when one is attached; `null` otherwise.
    /// </summary>
    public CurlCredential? Basic { get; init; }

    /// <summary>
    /// The values the secret mask replaces; empty unless secrets are attached.
    /// </summary>
    public IReadOnlyList<string> Secrets { get; init; } = [];

    /// <summary>
    /// How the draft's secrets appear in redacted output — the default mask
    /// unless one is attached.
    /// </summary>
    public SecretMask Mask { get; init; } = new();

    /// <summary>
    /// An assembled request with its draft — the shape a successful
    /// assembly yields.
    /// </summary>
    public static AssembledRequest Of(OutgoingRequest request, RequestDraft draft) =>
        new() { Request = request, Draft = draft };

    /// <summary>A refusal carrying the draft — the shape a failed assembly yields.</summary>
    public static AssembledRequest Refusal(SendAnswer refused, RequestDraft draft) =>
        new() { Refused = refused, Draft = draft };
}
