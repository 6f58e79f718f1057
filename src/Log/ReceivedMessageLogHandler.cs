/*
 * Logs each received response or event with its command id, formatted by the app's
 * IProtoObjectLogger. It always passes the message on, so it can sit anywhere in the inbound chain
 * without changing what follows.
 */
using System;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;
using Mobile.Connection.Handlers;

namespace Mobile.Connection.Log;

public class ReceivedMessageLogHandler : IInboundHandler
{
    private readonly IProtoObjectLogger _protoObjectLogger;
    private readonly ILogger _logger;

    public ReceivedMessageLogHandler(LoggerFactory loggerFactory, IProtoObjectLogger protoObjectLogger)
    {
        _protoObjectLogger = protoObjectLogger;
        _logger = loggerFactory.GetLogger<ReceivedMessageLogHandler>();
    }

    public void OnInbound(IPipeline pipeline, IInboundPipelineMessage message, Action<IInboundPipelineMessage> next)
    {
        if (message is ReceivedResponseOrEventPipelineMessage received)
        {
            // A null CommandId interpolates as empty text, giving "Received #: " followed by the
            // formatted object.
            _logger.Info($"Received #{received.CommandId}: {_protoObjectLogger.Format(received.ResponseOrEvent)}");
        }

        next(message);
    }
}
