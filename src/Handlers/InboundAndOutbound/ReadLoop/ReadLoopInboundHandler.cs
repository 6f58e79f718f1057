using System;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;

namespace Mobile.Connection.Handlers.InboundAndOutbound.ReadLoop;

/// <summary> Answers received bytes with a handled message outbound, for the channel to dispose. </summary>
public class ReadLoopInboundHandler : IReadLoopInboundHandler
{
    public void OnInbound(IPipeline pipeline, IInboundPipelineMessage message, Action<IInboundPipelineMessage> next)
    {
        if (message is ReceivedBytesMessage receivedBytesMessage)
        {
            pipeline.SendOutboundStream(new ReceivedBytesHandledMessage(receivedBytesMessage));
            return;
        }

        next(message);
    }
}
