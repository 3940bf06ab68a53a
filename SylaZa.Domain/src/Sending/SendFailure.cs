using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Sending;

/// <summary>
/// Por qué un viaje no llegó a una respuesta HTTP — distinto de una respuesta *incorrecta*
/// (un 500 llegó entero, y eso es una respuesta): aquí el viaje no se completó, así que no hay
/// estado ni cuerpo. Lo que sí se conoce se conserva.
/// </summary>
/// <remarks>
/// Cada caso es su propia forma de los datos, no un texto pelado: un tiempo de espera de 120
/// segundos y un certificado que no valida son cosas distintas, y quien pinta esto tiene que
/// poder decir una con sus cifras y otra con su causa, sin adivinarlo de una frase hecha.
/// </remarks>
public sealed record SendFailure
{
    /// <summary>
    /// Private, so every instance comes from a factory or Restore, and each kind carries only the
    /// fields its factory sets.
    /// </summary>
    private SendFailure(SendFailureKind kind)
    {
        Kind = kind;
    }

    public SendFailureKind Kind { get; }

    // Host y puerto, cuando se conocen: algunos casos traen los dos, y HostNotFound solo trae
    // el host. Por eso son anulables.
    public string? Host { get; private init; }

    /// <summary>
    /// Among the factories, only ConnectionRefused sets a port.
    /// </summary>
    public int? Port { get; private init; }

    /// <summary>
    /// Set by Certificate and TlsRejected. Hiding rewrites it, but leaves Host and File as they
    /// are.
    /// </summary>
    public string? Reason { get; private init; }

    /// <summary>Cuánto se esperó antes de rendirse — solo los casos que esperan un número de segundos.</summary>
    public TimeSpan? After { get; private init; }

    /// <summary>Cuántos bytes habían llegado cuando se detuvo el caudal — null en los demás casos.</summary>
    public long? Received { get; private init; }

    /// <summary>El texto sin clasificar de <see cref="SendFailureKind.Other"/> — null para las otras.</summary>
    public string? Message { get; private init; }

    /// <summary>
    /// Only RedirectsRanOut sets this. Its kind stays Other, so a non-null limit is the only thing
    /// that tells it apart from a plain Other.
    /// </summary>
    public int? RedirectLimit { get; private init; }

    /// <summary>
    /// Qué impidió usar el certificado de cliente. Aparte de <see cref="Reason"/>, que es el rechazo
    /// del propio servidor, no un problema del fichero que se manejó.
    /// </summary>
    public TlsMaterialRefusal? ClientCertificateRefusal { get; private init; }

    /// <summary>El fichero implicado en un certificado de cliente o una CA rechazados — su ruta como se escribió o eligió.</summary>
    public string? File { get; private init; }

    /// <summary>Qué impidió usar la CA extra.</summary>
    public TlsMaterialRefusal? AuthorityRefusal { get; private init; }

    /// <summary>
    /// This and AuthoritiesOnly come only from Certificate, and are false for every other kind.
    /// </summary>
    public bool RootUntrusted { get; private init; }

    public bool AuthoritiesOnly { get; private init; }

    /// <summary>
    /// Only the host is known, so Port stays null.
    /// </summary>
    public static SendFailure HostNotFound(string host) =>
        new(SendFailureKind.HostNotFound) { Host = host };

    public static SendFailure ConnectionRefused(string host, int port) =>
        new(SendFailureKind.ConnectionRefused) { Host = host, Port = port };

    /// <summary>El certificado presentado no valida — autofirmado, caducado, hostname que no casa, o una cadena incompleta sin la CA extra delante.</summary>
    public static SendFailure Certificate(
        string host,
        string reason,
        bool rootUntrusted = false,
        bool authoritiesOnly = false) =>
        new(SendFailureKind.Certificate)
            { Host = host, Reason = reason, RootUntrusted = rootUntrusted, AuthoritiesOnly = authoritiesOnly };

    /// <summary>El fichero de la CA extra no se pudo usar — <paramref name="file"/> es su ruta como se escribió.</summary>
    public static SendFailure Authority(TlsMaterialRefusal refusal, string? file) =>
        new(SendFailureKind.Authority) { AuthorityRefusal = refusal, File = file };

    public static SendFailure TlsRejected(string host, string reason) =>
        new(SendFailureKind.TlsRejected) { Host = host, Reason = reason };

    /// <summary>
    /// Carries no host, only how long the wait lasted.
    /// </summary>
    public static SendFailure TimedOut(TimeSpan after) =>
        new(SendFailureKind.TimedOut) { After = after };

    /// <summary>
    /// Received is the byte count at the moment the flow stopped, for example 4096 bytes after 30
    /// seconds.
    /// </summary>
    public static SendFailure Stalled(long received, TimeSpan after) =>
        new(SendFailureKind.Stalled) { Received = received, After = after };

    /// <summary>
    /// Carries no fields at all. Every property is null or false.
    /// </summary>
    public static SendFailure Cancelled() =>
        new(SendFailureKind.Cancelled);

    public static SendFailure Other(string message) =>
        new(SendFailureKind.Other) { Message = message };

    /// <summary>Un certificado de cliente que no se pudo presentar. La ruta queda en <see cref="File"/>.</summary>
    public static SendFailure ClientCertificate(
        string host,
        TlsMaterialRefusal refusal,
        string? file) =>
        new(SendFailureKind.ClientCertificate)
            { Host = host, ClientCertificateRefusal = refusal, File = file };

    /// <summary>
    /// Message holds the underlying text, and the limit is kept separately so it can be shown as a
    /// number.
    /// </summary>
    public static SendFailure RedirectsRanOut(int limit, string message) =>
        new(SendFailureKind.Other) { RedirectLimit = limit, Message = message };

    /// <summary>
    /// Reconstruye un fallo desde sus campos sueltos. Es distinto de Hiding: no toca el texto de
    /// Reason/Message, que se guarda tal cual.
    /// </summary>
    public static SendFailure Restore(
        SendFailureKind kind,
        string host,
        int? port,
        string? reason,
        TimeSpan? after,
        string? message,
        int? redirectLimit,
        TlsMaterialRefusal? clientCertificateRefusal,
        string? file,
        TlsMaterialRefusal? authorityRefusal,
        bool rootUntrusted,
        bool authoritiesOnly,
        long? received = null) =>
        new(kind)
        {
            Host = host,
            Port = port,
            Reason = reason,
            After = after,
            Message = message,
            RedirectLimit = redirectLimit,
            ClientCertificateRefusal = clientCertificateRefusal,
            File = file,
            AuthorityRefusal = authorityRefusal,
            RootUntrusted = rootUntrusted,
            AuthoritiesOnly = authoritiesOnly,
            Received = received,
        };

    /// <summary>
    /// El mismo fallo con su texto — Reason y Message — pasado por <paramref name="hide"/>, para
    /// ocultar las credenciales que pudieran traer.
    /// </summary>
    internal SendFailure Hiding(Func<string, string> hide) =>
        this with
        {
            Reason = Reason is null ? null : hide(Reason),
            Message = Message is null ? null : hide(Message),
        };
}
