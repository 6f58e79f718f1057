/*
 * Owns the SSL stream for a connection and moves bytes both ways. Send runs on the caller's thread
 * and acts on the message type: connect opens the stream and starts a reader thread, bytes are
 * written, handled messages are disposed, and disconnect closes the stream. The reader reuses one
 * buffer and, after handing each chunk inbound, blocks on _readPermit until that chunk is
 * released, so the buffer is not overwritten while a handler still reads it.
 */
using System;
using System.Threading;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Factories;
using Mobile.Connection.Connection.Pipelines;
using Mobile.Connection.Connection.Sockets;

namespace Mobile.Connection.Connection.Channel;

/// <summary>
/// Connects on <see cref="ConnectToEndPointMessage"/>, writes the outbound bytes, and sends what it
/// reads inbound; it reads on only once the previous <see cref="ReceivedBytesMessage"/> is disposed.
/// </summary>
public sealed class NetworkChannel : INetworkChannel
{
    private readonly IPipeline _pipeline;
    private readonly ISslConnectionFactory _sslConnectionFactory;
    private readonly ILogger _logger;
    /// <summary>
    /// Starts at zero, so each release lets the reader take exactly one more chunk; disconnect also
    /// releases it so that a blocked reader can finish.
    /// </summary>
    private readonly SemaphoreSlim _readPermit = new SemaphoreSlim(0);
    private ISslStream _stream;
    /// <summary>
    /// Written by Send and read on the reader thread, hence volatile.
    /// </summary>
    private volatile bool _closed;

    public NetworkChannel(IPipeline pipeline, ISslConnectionFactory sslConnectionFactory, ILogger logger)
    {
        _pipeline = pipeline;
        _sslConnectionFactory = sslConnectionFactory;
        _logger = logger;
    }

    public void Send(IOutboundPipelineMessage message)
    {
        switch (message)
        {
            case ConnectToEndPointMessage connectToEndPointMessage:
                Connect(connectToEndPointMessage.RemoteEndPoint);
                break;
            case SendBytesMessage sendBytesMessage:
                _stream.Write(sendBytesMessage.Bytes, 0, sendBytesMessage.Bytes.Length);
                break;
            case ReceivedBytesHandledMessage receivedBytesHandledMessage:
                receivedBytesHandledMessage.Dispose();
                break;
            case DisconnectMessage _:
                _closed = true;
                _stream?.Dispose();
                // _closed is set before this release, so the woken reader sees it and sends no
                // DisconnectedMessage.
                _readPermit.Release();
                break;
            default:
                _logger.Error("Cannot send " + message.GetType().Name);
                break;
        }
    }

    private void Connect(ConnectionEndPoint remoteEndPoint)
    {
        try
        {
            _stream = _sslConnectionFactory.Connect(remoteEndPoint);
        }
        catch (Exception exception)
        {
            // On a failed connect, no ConnectedMessage is sent and no reader thread starts.
            _pipeline.SendInboundStream(new PipelineFailureMessage(exception));
            return;
        }

        _pipeline.SendInboundStream(new ConnectedMessage(remoteEndPoint));
        // Captured so that the reader keeps this stream even if _stream is replaced later.
        var stream = _stream;
        new Thread(() => ReadLoop(stream)) { IsBackground = true }.Start();
    }

    private void ReadLoop(ISslStream stream)
    {
        var buffer = new byte[8192];
        try
        {
            int count;
            // A read of zero bytes means the peer closed the stream, which ends the loop just as
            // an exception does.
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                _pipeline.SendInboundStream(new ReceivedBytesMessage(new ArraySegment<byte>(buffer, 0, count), () => _readPermit.Release()));
                _readPermit.Wait();
            }
        }
        catch (Exception exception)
        {
            _logger.Info("Read ended: " + exception.Message);
        }

        // A DisconnectMessage closes quietly; otherwise the link is lost.
        if (!_closed)
        {
            _pipeline.SendInboundStream(new DisconnectedMessage());
        }
    }
}
