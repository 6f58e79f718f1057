/*
 * Creates a socket for a remote end point.
 */
using Mobile.Connection.Connection.Sockets;

namespace Mobile.Connection.Connection.Factories;

public interface ISocketFactory
{
    ISocket CreateSocket(ConnectionEndPoint remoteEndPoint);
}
