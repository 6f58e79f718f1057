/*
 * Picks the host name when it is non-empty, otherwise the IP, which may itself be null.
 */
using Mobile.Connection.Connection;

namespace Mobile.Connection.Extensions;

public static class ConnectionEndPointExtensions
{
    public static string GetHostOrIp(this ConnectionEndPoint endPoint)
    {
        return string.IsNullOrEmpty(endPoint.Host) ? endPoint.Ip : endPoint.Host;
    }
}
