/*
 * Supplies the protocol-specific handlers: bytes to messages inbound, messages to bytes outbound,
 * and the handshake sender. HubHandlerFactory ignores the logger and isProtoMessageOnly arguments.
 */
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Handlers.Outbound.Handshake;

namespace Mobile.Connection.Handlers;

/// <summary> Handed in by the app. </summary>
public interface IConnectionPipelineHandlerFactory
{
    IInboundHandler CreateBytesToProtoOrProtoMessageHandler(LoggerFactory loggerFactory, bool isProtoMessageOnly);

    IOutboundHandler CreateProtoMessageToBytesHandler();

    IInboundHandler CreateUpgradeToProtobufHandshakeHandler(ICIdUpgradeToProtobufHandshakeGenerator handshakeGenerator, LoggerFactory loggerFactory);
}
