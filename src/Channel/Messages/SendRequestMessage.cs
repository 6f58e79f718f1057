namespace Mobile.Connection.Connection.Channel.Messages;

/// <summary> A request to the server under its command id (null for a ping). </summary>
public class SendRequestMessage : IOutboundPipelineMessage
{
    public SendRequestMessage(object request, int? commandId)
    {
        Request = request;
        CommandId = commandId;
    }

    public object Request { get; }

    public int? CommandId { get; }
}
