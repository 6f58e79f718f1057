using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Mobile.Connection.Connection;

namespace Mobile.Connection.Tests;

internal static class Given
{
    public static ConnectionEndPoint Localhost(int port) => new ConnectionEndPoint("localhost", null, port);

    /// <summary> A loopback port that nothing listens on. </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary> Completes with the first value that the subscribed callback gets. </summary>
    public static Task<T> Raised<T>(Action<Action<T>> subscribe)
    {
        var raised = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        subscribe(value => raised.TrySetResult(value));
        return raised.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }
}
