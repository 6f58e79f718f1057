/*
 * Forwards each message along an ordered handler chain by continuation: every handler gets a
 * callback that resumes at the next index, so a handler that never calls it ends the message's
 * trip. Outbound messages that pass the last handler reach the network channel. Inbound messages
 * that pass the last handler are dropped.
 */
using System.Collections.Generic;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Channel;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Handlers;

namespace Mobile.Connection.Connection.Pipelines;

/// <summary>
/// Calls the handlers of each direction in the order they were added; each hands the message on
/// to the next one. The network channel sits behind the last outbound handler.
/// </summary>
public class Pipeline : IPipeline
{
    private readonly IReadOnlyList<IInboundHandler> _inboundHandlers;
    private readonly IReadOnlyList<IOutboundHandler> _outboundHandlers;
    private readonly ILogger _logger;
    /// <summary>
    /// Null until SetNetworkChannel is called; until then, outbound messages that pass every
    /// handler are only logged.
    /// </summary>
    private INetworkChannel _networkChannel;

    public Pipeline(IReadOnlyList<IInboundHandler> inboundHandlers, IReadOnlyList<IOutboundHandler> outboundHandlers, ILogger logger)
    {
        _inboundHandlers = inboundHandlers;
        _outboundHandlers = outboundHandlers;
        _logger = logger;
    }

    public void SetNetworkChannel(INetworkChannel networkChannel)
    {
        _networkChannel = networkChannel;
    }

    public void SendOutboundStream(IOutboundPipelineMessage message)
    {
        SendOutbound(0, message);
    }

    public void SendInboundStream(IInboundPipelineMessage message)
    {
        SendInbound(0, message);
    }

    private void SendOutbound(int index, IOutboundPipelineMessage message)
    {
        if (index < _outboundHandlers.Count)
        {
            // Example with two handlers: index 0 calls handler 0, whose next calls handler 1,
            // whose next reaches the channel at index 2.
            _outboundHandlers[index].OnOutbound(this, message, next => SendOutbound(index + 1, next));
        }
        else if (_networkChannel != null)
        {
            _networkChannel.Send(message);
        }
        else
        {
            _logger.Error("No network channel for " + message.GetType().Name);
        }
    }

    private void SendInbound(int index, IInboundPipelineMessage message)
    {
        if (index < _inboundHandlers.Count)
        {
            _inboundHandlers[index].OnInbound(this, message, next => SendInbound(index + 1, next));
        }
    }
}
