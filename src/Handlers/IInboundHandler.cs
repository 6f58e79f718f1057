/*
 * A handler passes a message on by calling next and stops it by not calling next, as
 * ReadLoopInboundHandler does with received bytes.
 */
using System;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;

namespace Mobile.Connection.Handlers;

public interface IInboundHandler
{
    void OnInbound(IPipeline pipeline, IInboundPipelineMessage message, Action<IInboundPipelineMessage> next);
}
