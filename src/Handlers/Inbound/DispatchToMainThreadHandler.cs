/*
 * Moves the rest of the inbound chain onto the main thread. next is called inside the dispatched
 * action, so every later handler runs wherever the dispatcher runs that action, not on the thread
 * that delivered the message.
 */
using System;
using Core.Tools.Threading;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;

namespace Mobile.Connection.Handlers.Inbound;

public class DispatchToMainThreadHandler : IInboundHandler
{
    private readonly IMainThreadDispatcher _mainThreadDispatcher;

    public DispatchToMainThreadHandler(IMainThreadDispatcher mainThreadDispatcher)
    {
        _mainThreadDispatcher = mainThreadDispatcher;
    }

    public void OnInbound(IPipeline pipeline, IInboundPipelineMessage message, Action<IInboundPipelineMessage> next)
    {
        _mainThreadDispatcher.Dispatch(() => next(message));
    }
}
