using Mobile.Connection.Connection.Channel;
using Mobile.Connection.Connection.Channel.Messages;

namespace Mobile.Connection.Connection.Pipelines;

public interface IPipeline
{
    void SetNetworkChannel(INetworkChannel networkChannel);

    /// <summary> Passes the message through the outbound handlers to the network channel. </summary>
    void SendOutboundStream(IOutboundPipelineMessage message);

    /// <summary> Passes the message through the inbound handlers to the final handler. </summary>
    void SendInboundStream(IInboundPipelineMessage message);
}
