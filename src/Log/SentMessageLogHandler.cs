/*
 * Logs each outgoing request with its mapped type, command id and formatted body, then always
 * passes the message on unchanged. It maps the type on its own, apart from
 * ProtoToProtoMessageHandler.
 */
using System;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;
using Mobile.Connection.Handlers;

namespace Mobile.Connection.Log;

public class SentMessageLogHandler : IOutboundHandler
{
    private readonly IProtoMessageMapper _protoMessageMapper;
    private readonly IProtoObjectLogger _protoObjectLogger;
    private readonly ILogger _logger;

    public SentMessageLogHandler(IProtoMessageMapper protoMessageMapper, LoggerFactory loggerFactory, IProtoObjectLogger protoObjectLogger)
    {
        _protoMessageMapper = protoMessageMapper;
        _protoObjectLogger = protoObjectLogger;
        _logger = loggerFactory.GetLogger<SentMessageLogHandler>();
    }

    public void OnOutbound(IPipeline pipeline, IOutboundPipelineMessage message, Action<IOutboundPipelineMessage> next)
    {
        if (message is SendRequestMessage request)
        {
            // Because the mapping happens here too, HubMessageMapper's exception for an unlisted
            // type is thrown at this point as well. For example, NicknameReq("alice") with command
            // id 7 logs "Sent NicknameReq #7: NicknameReq 'alice'" through HubObjectLogger.
            var messageType = _protoMessageMapper.GetMessageType(request.Request.GetType());
            _logger.Info($"Sent {messageType} #{request.CommandId}: {_protoObjectLogger.Format(request.Request)}");
        }

        next(message);
    }
}
