// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Files), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Files;

/// <summary>A file read, or the refusal that kept it from being read; exactly one of the two is set.</summary>
public sealed record MachineFileReading<T>
    where T : class
{
    private MachineFileReading(T? content, MachineFileRefusal? refusal)
    {
        Content = content;
        Refusal = refusal;
    }

    /// <summary>What was read; null when refused.</summary>
    public T? Content { get; }

    /// <summary>Why nothing was read; null when read.</summary>
    public MachineFileRefusal? Refusal { get; }

    public static MachineFileReading<T> Read(T content) => new(content ?? throw new ArgumentNullException(nameof(content)), null);

    public static MachineFileReading<T> Refused(MachineFileRefusal refusal) => new(null, refusal);
}
