/*
 * Empty outbound message that PipelineManager.Disconnect sends before dropping its pipeline.
 */
namespace Mobile.Connection.Connection.Channel.Messages
{
    public class DisconnectMessage : IOutboundPipelineMessage
    {
    }
}
