namespace SylaZa.Application.Transfer;

// Takes in a downloaded document's bytes up to a cap. The first write that
// would pass the cap keeps nothing more, marks the document too large and
// cancels the download it was handed, so the rest is never read.
internal sealed class CappedDocument(long maximumBytes, CancellationTokenSource download) : Stream
{
    private readonly MemoryStream _content = new();

    // Whether the document went past the cap; its bytes are then incomplete.
    public bool TooLarge { get; private set; }

    // The bytes taken in so far.
    public ReadOnlyMemory<byte> Content => new(_content.GetBuffer(), 0, (int)_content.Length);

    public override bool CanRead => false;

    public override bool CanSeek => false;

    public override bool CanWrite => true;

    public override long Length => _content.Length;

    public override long Position
    {
        get => _content.Length;
        set => throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count) => Write(buffer.AsSpan(offset, count));

    public override void Write(ReadOnlySpan<byte> buffer)
    {
        if (TooLarge)
            return;

        if (_content.Length + buffer.Length > maximumBytes)
        {
            TooLarge = true;
            download.Cancel();
            return;
        }

        _content.Write(buffer);
    }

    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        Write(buffer.AsSpan(offset, count));
        return Task.CompletedTask;
    }

    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        Write(buffer.Span);
        return ValueTask.CompletedTask;
    }

    public override void Flush()
    {
    }

    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            _content.Dispose();

        base.Dispose(disposing);
    }
}
