namespace SylaZa.Domain.Sending;

/// <summary>An HTTP authentication handshake the exchange itself has to speak.</summary>
public enum ChallengeScheme { Digest, Ntlm }
