/*
 * Creates and connects a TCP stream socket for an endpoint. It uses an IPv6 socket with IPv6-only
 * mode turned off and the connect timeout from build configuration.
 */
using System;
using System.Net.Sockets;
using Core.Container.Attributes;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Sockets;
using Mobile.Connection.Extensions;
using Mobile.Domain.Application;
using Mobile.Domain.Application.Configuration;

namespace Mobile.Connection.Connection.Factories
{
    /// <inheritdoc cref="ISocketFactory" />
    /// <summary>
    /// Creates <see cref="ISocket"/> that communicate with handler via mobile logic classes.
    /// </summary>
    [Export(typeof(ISocketFactory))]
    public sealed class MobileSocketFactory : ISocketFactory
    {
        private readonly int _connectTimeoutInSeconds;
        
        public MobileSocketFactory(IBuildConfiguration buildConfiguration)
        {
            // Read once here and passed to every socket this factory creates.
            _connectTimeoutInSeconds = buildConfiguration.SocketConnectTimeoutInSeconds;
        }

        public ISocket CreateSocket(ConnectionEndPoint remoteEndPoint)
        {
            var socket = new MobileSocketWrapper(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp, _connectTimeoutInSeconds);
            try
            {
                // Turned off before Connect, because the IPv6-only option applies only to an
                // unconnected socket. With it off, the InterNetworkV6 socket can reach IPv4 hosts
                // too.
                socket.DisableIpv6Only();
                socket.Connect(remoteEndPoint.GetHostOrIp(), remoteEndPoint.Port);
                return socket;
            }
            catch (Exception)
            {
                // On any failure the socket is disposed and the original exception rethrown, so
                // callers get either a connected socket or an exception.
                socket.Dispose();
                throw;
            }
        }
    }
}
