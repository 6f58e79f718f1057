/*
 * Tests pipelines from the example program's factories against the HubServer, watching results
 * through a final inbound handler that raises an event for each message type. The tests check
 * which thread each factory connects on, that a command id comes back with its response, and that
 * the channel waits for received bytes to be handled before it reads again.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Core.Container;
using Core.Tools.Application.Instrumentation.Log;
using Core.Tools.Threading;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.PipelineFactories;
using Mobile.Connection.Connection.Pipelines;
using Mobile.Connection.Example;
using Mobile.Connection.Handlers.Inbound;
using Mobile.Connection.Handlers.InboundAndOutbound.ReadLoop;
using Stubs;
using Xunit;

namespace Mobile.Connection.Tests;

public class PipelineTests
{
    private readonly FinalInboundHandler _finalHandler = new FinalInboundHandler();
    private readonly HubServer _hub = new HubServer();

    /// <summary>
    /// Call this before connecting, so an early message is not missed.
    /// </summary>
    private Task<T> Next<T>() where T : IInboundPipelineMessage => Given.Raised<T>(raise => _finalHandler.On<T>().Received += raise);

    private IPipeline Connect(IPipelineFactory pipelineFactory)
    {
        var pipeline = pipelineFactory.Create(_finalHandler, LoggerFactory.GetLoggerFactory("test"));
        pipeline.SendOutboundStream(new ConnectToEndPointMessage(Given.Localhost(_hub.Port)));
        return pipeline;
    }

    /// <summary> The main thread stand-in is no thread pool thread. </summary>
    private Task<bool> ConnectedOnThreadPool() =>
        Given.Raised<bool>(raise => _finalHandler.On<ConnectedMessage>().Received += _ => raise(Thread.CurrentThread.IsThreadPoolThread));

    [Fact]
    public async Task CIdPipelineConnectsOnTheMainThreadAndAnswersUnderTheCommandId()
    {
        var connectedOnThreadPool = ConnectedOnThreadPool();
        var authenticated = Next<AuthenticatedMessage>();
        var response = Next<ReceivedResponseOrEventPipelineMessage>();

        var pipeline = Connect(Program.CreateCIdPipelineFactory(new MainThreadDispatcher(), Program.ReadLoopFactory));
        // With the CId factory, the connect runs on the dispatcher's own thread, not on the thread
        // pool.
        Assert.False(await connectedOnThreadPool);
        await authenticated;
        // Sent once authenticated; the id 7 given here comes back on the response.
        pipeline.SendOutboundStream(new SendRequestMessage(new NicknameReq("alice"), 7));

        Assert.Equal((7, "Nickname alice is free"), ((await response).CommandId, (await response).ResponseOrEvent));
    }

    [Fact]
    public async Task LatencyPipelineConnectsOffTheMainThreadAndAnswersUnderTheCommandId()
    {
        var connectedOnThreadPool = ConnectedOnThreadPool();
        var response = Next<ReceivedResponseOrEventPipelineMessage>();
        var pipeline = Connect(Program.CreateLatencyPipelineFactory());
        // The latency factory connects on a thread pool thread.
        Assert.True(await connectedOnThreadPool);
        pipeline.SendOutboundStream(new SendRequestMessage(new NicknameReq("alice"), 3));
        Assert.Equal(3, (await response).CommandId);
    }

    [Fact]
    public void ChannelReadsOnOnlyOnceTheReceivedBytesAreHandled()
    {
        var received = new BlockingCollection<ReceivedBytesMessage>();
        var readLoopFactory = new Factory<IReadLoopInboundHandler>(() => new HoldingReadLoop(received));
        var pipeline = Connect(Program.CreateCIdPipelineFactory(new MainThreadDispatcher(), readLoopFactory));

        // The first bytes read are held here and not marked as handled.
        Assert.True(received.TryTake(out var welcome, 20000));
        pipeline.SendOutboundStream(new SendRequestMessage(new NicknameReq("alice"), 1));
        // The hub answers the request, yet nothing more is read within half a second while the
        // earlier bytes stay unhandled.
        Assert.False(received.TryTake(out _, 500));
        pipeline.SendOutboundStream(new ReceivedBytesHandledMessage(welcome));
        // Marking the held bytes as handled lets the channel read again, and the waiting answer
        // arrives.
        Assert.True(received.TryTake(out _, 20000));
    }

    /// <summary> Keeps the received bytes instead of handing them back. </summary>
    private sealed class HoldingReadLoop(BlockingCollection<ReceivedBytesMessage> received) : IReadLoopInboundHandler
    {
        /// <summary>
        /// Takes received bytes off the chain without calling next, so nothing downstream sees them
        /// or marks them as handled; other messages pass on.
        /// </summary>
        public void OnInbound(IPipeline pipeline, IInboundPipelineMessage message, Action<IInboundPipelineMessage> next)
        {
            if (message is ReceivedBytesMessage receivedBytesMessage)
            {
                received.Add(receivedBytesMessage);
                return;
            }

            next(message);
        }
    }
}
