/*
 * Drives a pipeline manager from the example program against the HubServer. The test class is also
 * the maintenance error source, so message events and maintenance error codes land in one queue
 * whose order the tests assert. Raised pairs each awaited event value with the manager's state,
 * read inside the event callback.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading.Tasks;
using Core.Protobuf.Common;
using Core.Protobuf.Server.Common;
using Core.Tools.Threading;
using Mobile.Connection.Connection;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.CId.Translators;
using Mobile.Connection.Connection.PipelineManagement;
using Mobile.Connection.Example;
using Mobile.Connection.Maintenance;
using Mobile.Domain.Connection;
using Stubs;
using Xunit;

namespace Mobile.Connection.Tests;

public class PipelineManagerTests : IMaintenanceErrorResponseEventSource
{
    private readonly ConcurrentQueue<string> _calls = new ConcurrentQueue<string>();
    private readonly HubServer _hub = new HubServer();
    private readonly IPipelineManager _manager;

    public PipelineManagerTests()
    {
        var pipelineFactory = Program.CreateCIdPipelineFactory(new MainThreadDispatcher(), Program.ReadLoopFactory);
        _manager = Program.CreatePipelineManagerFactory(pipelineFactory, this).Create("test");
        _manager.PipelineMessageReceived += message => _calls.Enqueue($"message #{message.CommandId}");
    }

    void IMaintenanceErrorResponseEventSource.RaiseMaintenanceErrorResponseReceivedIfNeeded(string errorCode) => _calls.Enqueue("maintenance " + errorCode);

    private Task<(T, ConnectionState)> Raised<T>(Action<Action<T>> subscribe) =>
        Given.Raised<(T, ConnectionState)>(raise => subscribe(value => raise((value, _manager.State))));

    /// <summary>
    /// The 20-second limit makes a missing answer fail the test instead of hanging it.
    /// </summary>
    private Task<IResultWithResponse> Send(object request) => _manager.SendRequest(request).Result.WaitAsync(TimeSpan.FromSeconds(20));

    private async Task<ConnectionEndPoint> ConnectAndAuthenticate()
    {
        var endPoint = Given.Localhost(_hub.Port);
        var authenticated = Raised<bool>(raise => _manager.Authenticated += () => raise(true));
        _manager.Connect(new ConnectToEndPointMessage(endPoint));
        Assert.Equal((true, ConnectionState.Authenticated), await authenticated);
        return endPoint;
    }

    [Fact]
    public async Task ConnectRequestAndDisconnect()
    {
        var connected = Raised<ConnectionEndPoint>(raise => _manager.Connected += raise);
        // Connected fires while the state is still Connected, before Authenticated, and carries
        // the endpoint that was passed in.
        Assert.Equal((await ConnectAndAuthenticate(), ConnectionState.Connected), await connected);

        var answered = Send(new NicknameReq("alice"));
        var refused = Send(new NicknameReq("al ice"));
        Assert.Equal("Nickname alice is free", (await answered).Response);
        Assert.Equal("CH_NICKNAME_INVALID", ((IErrorResponse)(await refused).Response).ErrorCode);
        Assert.False((await refused).Succeed);
        // The two requests got ids 1 and 2 in send order, and the error code was checked only
        // after both message events.
        Assert.Equal(new[] { "message #1", "message #2", "maintenance CH_NICKNAME_INVALID" }, _calls);

        var disconnected = Raised<DisconnectReason>(raise => _manager.Disconnected += raise);
        _manager.Disconnect(DisconnectReason.UserRequest);
        // When Disconnected fires after a user request, the state already reads Disconnected.
        Assert.Equal((DisconnectReason.UserRequest, ConnectionState.Disconnected), await disconnected);
        var afterDisconnect = await Send(new NicknameReq("bob"));
        // After disconnecting, a request still completes, with a result that translates to the
        // connection error.
        Assert.IsType<CIdConnectionError>(new CIdErrorTranslator(new CIdErrorMessageTranslator()).Translate(afterDisconnect));
    }

    [Fact]
    public async Task PingTakesNoCommandIdAndADroppedLinkIsANetworkError()
    {
        await ConnectAndAuthenticate();
        Assert.Equal("PONG", (await Send(new ProtoProxyPingReq())).Response);
        await Send(new NicknameReq("alice"));
        // The ping's message carries no command id, so its entry ends at "#", and the next request
        // still gets id 1.
        Assert.Equal(new[] { "message #", "message #1" }, _calls);

        var disconnected = Raised<DisconnectReason>(raise => _manager.Disconnected += raise);
        _hub.Dispose();
        // A dropped link reports NetworkError, while the state still reads Authenticated when the
        // event fires.
        Assert.Equal((DisconnectReason.NetworkError, ConnectionState.Authenticated), await disconnected);
    }

    [Fact]
    public async Task FailedConnectReachesFailureListenersAndASecondConnectThrows()
    {
        var failure = Raised<PipelineFailureMessage>(raise => _manager.PipelineFailureMessageReceived += raise);
        var connect = new ConnectToEndPointMessage(Given.Localhost(Given.FreePort()));

        _manager.Connect(connect);
        // The failure message carries the socket exception from the refused connect.
        Assert.IsAssignableFrom<SocketException>((await failure).Item1.Exception);
        // A second connect on the same manager throws, even though the first one failed.
        Assert.Throws<InvalidOperationException>(() => _manager.Connect(connect));
    }
}
