/*
 * Carries a decoded response or event with its command id; HubBytesToMessagesHandler passes a null
 * id when the id field is not an integer.
 */
namespace Mobile.Connection.Connection.Channel.Messages;

public class ReceivedResponseOrEventPipelineMessage : IInboundPipelineMessage
{
    public ReceivedResponseOrEventPipelineMessage(object responseOrEvent, int? commandId)
    {
        ResponseOrEvent = responseOrEvent;
        CommandId = commandId;
    }

    public object ResponseOrEvent { get; }

    public int? CommandId { get; }
}
