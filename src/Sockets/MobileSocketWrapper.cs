/*
 * Wraps a System.Net.Sockets socket. Its connect blocks the caller until the connect succeeds,
 * fails or the timeout passes; on timeout, WaitAsync throws a TimeoutException. GetStream returns
 * a NetworkStream that owns the socket, so disposing the stream closes the socket too.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Mobile.Connection.Connection.Sockets;

/// <summary> A socket whose connect gives up after the given number of seconds. </summary>
public sealed class MobileSocketWrapper : ISocket
{
    private readonly Socket _socket;
    private readonly int _connectTimeoutInSeconds;

    public MobileSocketWrapper(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, int connectTimeoutInSeconds)
    {
        _socket = new Socket(addressFamily, socketType, protocolType);
        _connectTimeoutInSeconds = connectTimeoutInSeconds;
    }

    public void DisableIpv6Only()
    {
        _socket.DualMode = true;
    }

    public void Connect(string host, int port)
    {
        _socket.ConnectAsync(host, port).WaitAsync(TimeSpan.FromSeconds(_connectTimeoutInSeconds)).GetAwaiter().GetResult();
    }

    public Stream GetStream()
    {
        return new NetworkStream(_socket, true);
    }

    public void Dispose()
    {
        _socket.Dispose();
    }
}
