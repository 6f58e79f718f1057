/*
 * Holds a remote host name, IP and port; Program passes a host with a null IP.
 */
namespace Mobile.Connection.Connection;

public class ConnectionEndPoint
{
    public ConnectionEndPoint(string host, string ip, int port)
    {
        Host = host;
        Ip = ip;
        Port = port;
    }

    public string Host { get; }

    public string Ip { get; }

    public int Port { get; }
}
