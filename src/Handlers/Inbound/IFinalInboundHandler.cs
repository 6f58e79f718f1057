/*
 * A final inbound handler that lets callers subscribe to one inbound message type through On.
 */
using System;
using Mobile.Connection.Connection.Channel.Messages;

namespace Mobile.Connection.Handlers.Inbound;

public interface IFinalInboundHandler : IInboundHandler
{
    IInboundMessageSource<TMessage> On<TMessage>() where TMessage : IInboundPipelineMessage;
}

public interface IInboundMessageSource<out TMessage>
{
    event Action<TMessage> Received;
}
