/*
 * Inbound message wrapping an exception. PipelineManager forwards it unchanged through its
 * PipelineFailureMessageReceived event.
 */
using System;
using JetBrains.Annotations;

namespace Mobile.Connection.Connection.Channel.Messages
{
    [PublicAPI]
    public class PipelineFailureMessage : IInboundPipelineMessage
    {
        public PipelineFailureMessage(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
