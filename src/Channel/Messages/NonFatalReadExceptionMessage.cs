/*
 * Inbound pipeline message that carries an IOException, kept as the read-only Exception property.
 */
using System.IO;

namespace Mobile.Connection.Connection.Channel.Messages
{
    public class NonFatalReadExceptionMessage : IInboundPipelineMessage
    {
        public NonFatalReadExceptionMessage(IOException exception)
        {
            Exception = exception;
        }

        public IOException Exception { get; }
    }
}
