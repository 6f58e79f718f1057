/*
 * Outbound message holding the endpoint to connect to. PipelineManager.Connect sends it right
 * after creating the pipeline.
 */
namespace Mobile.Connection.Connection.Channel.Messages
{
    public class ConnectToEndPointMessage : IOutboundPipelineMessage
    {
        public ConnectToEndPointMessage(ConnectionEndPoint remoteEndPoint)
        {
            RemoteEndPoint = remoteEndPoint;
        }

        public ConnectionEndPoint RemoteEndPoint { get; }
    }
}
