/*
 * Outbound message that owns a ReceivedBytesMessage and disposes it when it is itself disposed.
 */
using System;
using Core.Tools.Application.Instrumentation.Log;

namespace Mobile.Connection.Connection.Channel.Messages
{
    public class ReceivedBytesHandledMessage : IOutboundPipelineMessage, IDisposable
    {
        private readonly ReceivedBytesMessage _handledMessage;

        public ReceivedBytesHandledMessage(ReceivedBytesMessage handledMessage)
        {
            _handledMessage = handledMessage;
        }
        
        #region IDisposable

        ~ReceivedBytesHandledMessage()
        {
            _logger.Error("You should always Dispose of ReceivedBytesHandledMessage");
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization means the finalizer's error log fires only for instances
            // that were never disposed.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The finalizer path returns here without touching _handledMessage, because that
            // managed object may already be finalized. Only Dispose releases it.
            if (!disposing)
            {
                return;
            }

            _handledMessage.Dispose();
        }

        #endregion

        private static readonly ILogger _logger = LoggerFactory.GetClassLogger(nameof(ReceivedBytesHandledMessage));
    }
}
