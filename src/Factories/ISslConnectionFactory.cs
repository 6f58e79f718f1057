/*
 * Opens an SSL stream to an end point; NetworkChannel reports its exceptions inbound as failures.
 */
using Mobile.Connection.Connection.Sockets;

namespace Mobile.Connection.Connection.Factories;

public interface ISslConnectionFactory
{
    ISslStream Connect(ConnectionEndPoint connectionEndPoint);
}
