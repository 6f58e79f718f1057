/*
 * Holds raw bytes, which NetworkChannel writes to the stream in full.
 */
namespace Mobile.Connection.Connection.Channel.Messages;

public class SendBytesMessage : IOutboundPipelineMessage
{
    public SendBytesMessage(byte[] bytes)
    {
        Bytes = bytes;
    }

    public byte[] Bytes { get; }
}
