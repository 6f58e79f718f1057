/*
 * Takes outbound pipeline messages; NetworkChannel acts on each according to its type.
 */
using Mobile.Connection.Connection.Channel.Messages;

namespace Mobile.Connection.Connection.Channel;

public interface INetworkChannel
{
    void Send(IOutboundPipelineMessage message);
}
