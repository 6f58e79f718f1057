/*
 * Ends the inbound chain and fans messages out to typed subscribers. Callers get one source per
 * message type through On, which creates it on first request, and subscribe to its Received event.
 * OnInbound raises the source whose type matches the message and passes nothing further.
 */
using System;
using System.Collections.Concurrent;
using Core.Tools.Extensions;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;

namespace Mobile.Connection.Handlers.Inbound;

public class FinalInboundHandler : IFinalInboundHandler
{
    private readonly ConcurrentDictionary<Type, IMessageSource> _sources = new ConcurrentDictionary<Type, IMessageSource>();

    public IInboundMessageSource<TMessage> On<TMessage>() where TMessage : IInboundPipelineMessage
    {
        // GetOrAdd keeps one source per type even under concurrent calls; the cast holds because
        // the key typeof(TMessage) is only ever paired with a MessageSource<TMessage>.
        return (MessageSource<TMessage>)_sources.GetOrAdd(typeof(TMessage), _ => new MessageSource<TMessage>());
    }

    public void OnInbound(IPipeline pipeline, IInboundPipelineMessage message, Action<IInboundPipelineMessage> next)
    {
        // The lookup uses the exact runtime type, so a subscription to a base type or interface
        // never receives derived messages; messages without a source are dropped.
        if (_sources.TryGetValue(message.GetType(), out var source))
        {
            source.Raise(message);
        }
    }

    private interface IMessageSource
    {
        void Raise(IInboundPipelineMessage message);
    }

    private sealed class MessageSource<TMessage> : IMessageSource, IInboundMessageSource<TMessage>
    {
        public event Action<TMessage> Received;

        public void Raise(IInboundPipelineMessage message)
        {
            Received.Raise((TMessage)message);
        }
    }
}
