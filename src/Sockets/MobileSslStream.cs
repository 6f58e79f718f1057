using System;
using System.Net.Security;
using Mobile.Connection.Connection.Factories;
using Mobile.Connection.Extensions;

namespace Mobile.Connection.Connection.Sockets;

/// <summary> A TLS client stream over a socket from the socket factory; disposing it closes the socket. </summary>
public sealed class MobileSslStream : SslStream, ISslStream
{
    private readonly string _targetHost;
    private readonly int _authenticateTimeoutInSeconds;

    public MobileSslStream(
        ConnectionEndPoint remoteEndPoint,
        ISocketFactory socketFactory,
        int authenticateTimeoutInSeconds,
        int readTimeout,
        int writeTimeout)
        : base(socketFactory.CreateSocket(remoteEndPoint).GetStream())
    {
        _targetHost = remoteEndPoint.GetHostOrIp();
        _authenticateTimeoutInSeconds = authenticateTimeoutInSeconds;
        ReadTimeout = readTimeout;
        WriteTimeout = writeTimeout;
    }

    /// <summary> Validates the server certificate against the endpoint's host. </summary>
    public void AuthenticateAsClient()
    {
        AuthenticateAsClientAsync(_targetHost).WaitAsync(TimeSpan.FromSeconds(_authenticateTimeoutInSeconds)).GetAwaiter().GetResult();
    }
}
