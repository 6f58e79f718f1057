/*
 * Empty inbound message on which PipelineManager raises Disconnected with NetworkError.
 */
namespace Mobile.Connection.Connection.Channel.Messages
{
    public class DisconnectedMessage : IInboundPipelineMessage
    {
    }
}
