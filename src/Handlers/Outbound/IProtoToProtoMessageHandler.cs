/*
 * Marker for the outbound handler that turns requests into ProtoMessage values.
 */
namespace Mobile.Connection.Handlers.Outbound;

public interface IProtoToProtoMessageHandler : IOutboundHandler
{
}
