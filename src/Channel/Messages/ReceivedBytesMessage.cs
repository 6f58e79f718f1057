using System;

namespace Mobile.Connection.Connection.Channel.Messages;

/// <summary> Bytes the channel read; the channel reads on only once this message is disposed. </summary>
public class ReceivedBytesMessage : IInboundPipelineMessage, IDisposable
{
    private readonly Action _disposed;

    public ReceivedBytesMessage(ArraySegment<byte> bytes, Action disposed)
    {
        Bytes = bytes;
        _disposed = disposed;
    }

    public ArraySegment<byte> Bytes { get; }

    public void Dispose()
    {
        _disposed();
    }
}
