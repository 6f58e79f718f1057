/*
 * Inbound message holding the remote endpoint, which PipelineManager passes on through its
 * Connected event.
 */
namespace Mobile.Connection.Connection.Channel.Messages
{
    public class ConnectedMessage : IInboundPipelineMessage
    {
        public ConnectedMessage(ConnectionEndPoint remoteEndPoint)
        {
            RemoteEndPoint = remoteEndPoint;
        }

        public ConnectionEndPoint RemoteEndPoint { get; }
    }
}
