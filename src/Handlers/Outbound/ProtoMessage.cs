/*
 * An outbound request tagged with its mapped type name and command id; HubMessageToBytesHandler
 * writes it as one line, with "-" for a null id.
 */
using Mobile.Connection.Connection.Channel.Messages;

namespace Mobile.Connection.Handlers.Outbound;

public class ProtoMessage : IOutboundPipelineMessage
{
    public ProtoMessage(string messageType, int? commandId, object message)
    {
        MessageType = messageType;
        CommandId = commandId;
        Message = message;
    }

    public string MessageType { get; }

    public int? CommandId { get; }

    public object Message { get; }
}
