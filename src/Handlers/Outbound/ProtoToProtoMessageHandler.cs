/*
 * Messages that are not requests pass through unchanged. For a SendRequestMessage, the mapper
 * names the type from the request's runtime type, the pairing is logged, and a ProtoMessage
 * carrying the same command id and request object goes on.
 */
using System;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;

namespace Mobile.Connection.Handlers.Outbound;

/// <summary> A request becomes a <see cref="ProtoMessage"/> of the type the mapper gives. </summary>
public class ProtoToProtoMessageHandler : IProtoToProtoMessageHandler
{
    private readonly IProtoMessageMapper _protoMessageMapper;
    private readonly ILogger _logger;

    public ProtoToProtoMessageHandler(IProtoMessageMapper protoMessageMapper, ILogger logger)
    {
        _protoMessageMapper = protoMessageMapper;
        _logger = logger;
    }

    public void OnOutbound(IPipeline pipeline, IOutboundPipelineMessage message, Action<IOutboundPipelineMessage> next)
    {
        if (!(message is SendRequestMessage request))
        {
            next(message);
            return;
        }

        // With HubMessageMapper, a NicknameReq maps to "NicknameReq", and a type not listed in
        // HubMessageTypes throws ArgumentException, so that request never reaches next.
        var messageType = _protoMessageMapper.GetMessageType(request.Request.GetType());
        _logger.Info($"#{request.CommandId} is {messageType}");
        next(new ProtoMessage(messageType, request.CommandId, request.Request));
    }
}
