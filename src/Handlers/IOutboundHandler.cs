/*
 * A handler may pass a different message to next, as ProtoToProtoMessageHandler does when it
 * replaces a request with a ProtoMessage.
 */
using System;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;

namespace Mobile.Connection.Handlers;

public interface IOutboundHandler
{
    void OnOutbound(IPipeline pipeline, IOutboundPipelineMessage message, Action<IOutboundPipelineMessage> next);
}
