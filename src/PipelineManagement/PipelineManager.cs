/*
 * Owns one pipeline at a time for a connection. Connect builds a final inbound handler, subscribes
 * to its messages, bumps the logger version, creates a pipeline and sends the connect message into
 * it. Messages reaching the final handler update State and are re-raised as this class's events,
 * and error responses also go to the maintenance event source. Disconnect unsubscribes, sends a
 * DisconnectMessage, drops the pipeline and raises Disconnected, after which Connect may run
 * again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Core.Container;
using Core.Container.Attributes;
using Core.Protobuf.Server.Common;
using Core.Tools.Application.Instrumentation.Log;
using Core.Tools.Extensions;
using Core.Tools.Threading.Asserts;
using Mobile.Connection.Connection.Channel;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.PipelineFactories;
using Mobile.Connection.Connection.ServerRequests;
using Mobile.Connection.Handlers.Inbound;
using Mobile.Connection.Maintenance;
using Mobile.Domain.Connection;

namespace Mobile.Connection.Connection.PipelineManagement
{
    /// <inheritdoc cref="IPipelineManager" />
    /// <summary>
    /// Represents manager of pipeline(s) lifecycle.
    /// </summary>
    [Export(InstanceKind.NewEveryTimeResolved, typeof(IPipelineManager))]
    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
    public class PipelineManager : IPipelineManager
    {
        private readonly ICommandIdGenerator _cmdIdGenerator;
        private readonly IFactory<IFinalInboundHandler> _finalInboundStreamHandlerFactory;
        private readonly LoggerFactory _loggerFactory;
        private readonly IMaintenanceErrorResponseEventSource _maintenanceErrorResponseEventSource;
        private readonly IPipelineFactory _pipelineFactory;
        private readonly IServerRequestFactory _serverRequestFactory;

        /// <summary>
        /// Set together in Connect and cleared together in Disconnect. A null _pipeline is what
        /// Connect, SendMessage and SendRequest test for.
        /// </summary>
        private IFinalInboundHandler _finalHandler;
        private Pipelines.IPipeline _pipeline;

        public PipelineManager(
            LoggerFactory loggerFactory,
            IPipelineFactory pipelineFactory,
            IFactory<IFinalInboundHandler> finalInboundStreamHandlerFactory,
            ICommandIdGenerator cmdIdGenerator,
            IServerRequestFactory serverRequestFactory,
            IMaintenanceModeExitEventSource maintenanceModeExitEventSource,
            IMaintenanceErrorResponseEventSource maintenanceErrorResponseEventSource)
        {
            _loggerFactory = loggerFactory;
            _pipelineFactory = pipelineFactory;
            _finalInboundStreamHandlerFactory = finalInboundStreamHandlerFactory;
            _cmdIdGenerator = cmdIdGenerator;
            _serverRequestFactory = serverRequestFactory;
            _maintenanceErrorResponseEventSource = maintenanceErrorResponseEventSource;
        }

        public event Action Authenticated;

        public event Action<PipelineFailureMessage> PipelineFailureMessageReceived;

        public event Action<ReceivedResponseOrEventPipelineMessage> PipelineMessageReceived;

        public event Action<ConnectionEndPoint> Connected;

        public event Action<DisconnectReason> Disconnected;

        /// <summary>
        /// Set to Connected and Authenticated by inbound messages, and to Disconnected only by
        /// Disconnect. A DisconnectedMessage leaves it unchanged.
        /// </summary>
        public ConnectionState State { get; private set; }

        public void Connect(ConnectToEndPointMessage connectToEndPointMessage)
        {
            // Only one live pipeline per manager. Once Disconnect has cleared _pipeline, Connect
            // can run again and builds a fresh handler and pipeline.
            if (_pipeline != null)
            {
                throw new InvalidOperationException("Already initialized");
            }

            _finalHandler = _finalInboundStreamHandlerFactory.Create();
            // Handlers are attached before the pipeline is created or the connect message is sent,
            // so messages produced by either step already reach them.
            SubscribeToMessages(_finalHandler);

            // Incremented before Create, so every logger the pipeline factory takes from
            // _loggerFactory for this pipeline is obtained after the bump.
            _loggerFactory.IncrementVersion();
            _pipeline = _pipelineFactory.Create(_finalHandler, _loggerFactory);
            SendMessage(connectToEndPointMessage);
        }

        public void Disconnect(DisconnectReason disconnectReason)
        {
            // State changes first, even with no pipeline. Disconnect on an unconnected manager
            // still logs and raises Disconnected.
            State = ConnectionState.Disconnected;
            if (_finalHandler != null)
            {
                // Unsubscribing before the DisconnectMessage is sent means a later
                // DisconnectedMessage no longer reaches onDisconnectedMessage, so Disconnected is
                // not raised again for it.
                UnsubscribeFromMessages(_finalHandler);
            }

            _pipeline?.SendOutboundStream(new DisconnectMessage());
            _finalHandler = null;
            // Clearing both fields makes SendMessage a no-op and SendRequest return disconnected
            // requests until the next Connect.
            _pipeline = null;

            _loggerFactory.GetRootLogger().Info("Pipeline Disposed. Reason: " + disconnectReason);
            Disconnected.Raise(disconnectReason);
        }

        public void SendMessage(IOutboundPipelineMessage message)
        {
            _pipeline?.SendOutboundStream(message);
        }

        public IServerRequest SendRequest(object request)
        {
            if (_pipeline == null)
            {
                return _serverRequestFactory.CreateDisconnectedServerRequest();
            }

            // Proxy ping requests get a null command id and do not draw from the generator, while
            // every other request takes the next id. For example, a ping is sent as
            // SendRequestMessage(ping, null).
            var commandId = request is ProtoProxyPingReq
                ? null
                : _cmdIdGenerator.GetNext();
            SendMessage(new SendRequestMessage(request, commandId));
            // The server request is bound to the current final handler with the same command id
            // that was just sent.
            return _serverRequestFactory.CreateServerRequest(commandId, _finalHandler);
        }

        /// <summary>
        /// Virtual pair: an override of one should be matched in the other, so that Disconnect
        /// removes exactly what Connect added.
        /// </summary>
        protected virtual void SubscribeToMessages(IFinalInboundHandler finalHandler)
        {
            finalHandler.On<AuthenticatedMessage>().Received += onAuthenticatedMessage;
            finalHandler.On<PipelineFailureMessage>().Received += onPipelineFailureMessage;
            finalHandler.On<ReceivedResponseOrEventPipelineMessage>().Received += onPipelineMessageReceived;
            finalHandler.On<ConnectedMessage>().Received += onConnectedMessage;
            finalHandler.On<DisconnectedMessage>().Received += onDisconnectedMessage;
        }

        protected virtual void UnsubscribeFromMessages(IFinalInboundHandler finalHandler)
        {
            finalHandler.On<AuthenticatedMessage>().Received -= onAuthenticatedMessage;
            finalHandler.On<PipelineFailureMessage>().Received -= onPipelineFailureMessage;
            finalHandler.On<ReceivedResponseOrEventPipelineMessage>().Received -= onPipelineMessageReceived;
            finalHandler.On<ConnectedMessage>().Received -= onConnectedMessage;
            finalHandler.On<DisconnectedMessage>().Received -= onDisconnectedMessage;
        }

        private void onAuthenticatedMessage(AuthenticatedMessage authenticatedMessage)
        {
            State = ConnectionState.Authenticated;
            Authenticated.Raise();
        }

        private void onPipelineFailureMessage(PipelineFailureMessage pipelineFailureMessage)
        {
            PipelineFailureMessageReceived.Raise(pipelineFailureMessage);
        }

        /// <summary>
        /// Asserts it runs on the main thread, and raises PipelineMessageReceived before the
        /// maintenance check.
        /// </summary>
        private void onPipelineMessageReceived(ReceivedResponseOrEventPipelineMessage responseOrEventPipelineMessage)
        {
            ThreadAssert.IsMain();
            PipelineMessageReceived.Raise(responseOrEventPipelineMessage);
            tryRaiseErrorResponseEvent(responseOrEventPipelineMessage);
        }

        private void tryRaiseErrorResponseEvent(ReceivedResponseOrEventPipelineMessage responseOrEventPipelineMessage)
        {
            // Only error responses are forwarded, and only their ErrorCode. Whether a maintenance
            // event fires is decided by the event source.
            if (responseOrEventPipelineMessage.ResponseOrEvent is Core.Protobuf.Common.IErrorResponse errorResponse)
            {
                _maintenanceErrorResponseEventSource.RaiseMaintenanceErrorResponseReceivedIfNeeded(errorResponse.ErrorCode);
            }
        }

        private void onConnectedMessage(ConnectedMessage connectedMessage)
        {
            State = ConnectionState.Connected;
            Connected.Raise(connectedMessage.RemoteEndPoint);
        }

        private void onDisconnectedMessage(DisconnectedMessage disconnectedMessage)
        {
            // Raises Disconnected with NetworkError but leaves State, _pipeline and _finalHandler
            // unchanged. Clearing them happens only through Disconnect.
            Disconnected.Raise(DisconnectReason.NetworkError);
        }
    }
}
