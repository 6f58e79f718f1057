/*
 * Empty inbound message on which PipelineManager sets its state to Authenticated.
 */
namespace Mobile.Connection.Connection.Channel.Messages
{
    public class AuthenticatedMessage : IInboundPipelineMessage
    {
    }
}
