/*
 * Marker with no members for messages that travel through outbound handlers.
 */
namespace Mobile.Connection.Connection.Channel.Messages;

public interface IOutboundPipelineMessage
{
}
