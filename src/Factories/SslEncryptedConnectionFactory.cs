using System;
using System.Net.Sockets;
using Core.Container.Attributes;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Sockets;
using Mobile.Domain.Application.Configuration;

namespace Mobile.Connection.Connection.Factories
{
    /// <inheritdoc cref="ISslConnectionFactory" />
    /// <summary>
    /// Creates <see cref="ISslStream"/> that communicate with handler via mobile logic classes.
    /// </summary>
    [Export(typeof(ISslConnectionFactory))]
    public sealed class SslEncryptedConnectionFactory : ISslConnectionFactory
    {
        /// <summary>
        /// The read timeout must be longer than the server heartbeat period, or an idle but healthy
        /// link would time out. 30000 + 2000 = 32000 ms.
        /// </summary>
        private const int HeartbeatFromServerReceivingPeriod = 30 * 1000; // 30 seconds - sent by server
        private const int TimeoutReadDiffToAllowHeartbeatReceiving = 2 * 1000; // to allow the timer tick on the server site

        // *HARDCODED* values
        private const int DefaultReadTimeout = HeartbeatFromServerReceivingPeriod + TimeoutReadDiffToAllowHeartbeatReceiving; // heartbeat period + allowance for the timer tick on the server site
        /// <summary>
        /// Writes give up after 20 seconds.
        /// </summary>
        private const int DefaultWriteTimeout = 20000; // 20 sec

        private readonly IBuildConfiguration _buildConfiguration;
        private readonly ISocketFactory _socketFactory;

        public SslEncryptedConnectionFactory(
            IBuildConfiguration buildConfiguration,
            ISocketFactory socketFactory)
        {
            _buildConfiguration = buildConfiguration;
            _socketFactory = socketFactory;
        }

        public ISslStream Connect(ConnectionEndPoint connectionEndPoint)
        {
            var sslStream = new MobileSslStream(
                connectionEndPoint,
                _socketFactory,
                _buildConfiguration.SslStreamAuthenticateTimeoutInSeconds,
                DefaultReadTimeout,
                DefaultWriteTimeout);
            // If authentication fails the stream is disposed and the exception is rethrown, so the
            // caller owns only a fully authenticated stream.
            try
            {
                sslStream.AuthenticateAsClient();
            }
            catch (Exception)
            {
                sslStream.Dispose();
                throw;
            }

            return sslStream;
        }
    }
}
