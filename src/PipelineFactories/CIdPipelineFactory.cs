/*
 * Builds the CId connection pipeline. Each Create call makes fresh handler instances and registers
 * them in a fixed order: four outbound, then six inbound followed by the caller's finalHandler. It
 * then creates a network channel for the pipeline and attaches it. The proto message mapper is
 * made once in the constructor and shared by the sent-message logging and proto-to-proto handlers
 * of every pipeline this factory builds.
 */
using System.Diagnostics.CodeAnalysis;
using Core.Container;
using Core.Container.Attributes;
using Core.Tools.Application.Instrumentation.Log;
using Core.Tools.Threading;
using Mobile.Connection.Connection.Channel;
using Mobile.Connection.Connection.Pipelines;
using Mobile.Connection.Handlers;
using Mobile.Connection.Handlers.Inbound;
using Mobile.Connection.Handlers.InboundAndOutbound.ReadLoop;
using Mobile.Connection.Handlers.Outbound;
using Mobile.Connection.Handlers.Outbound.Handshake;
using Mobile.Connection.Log;
using Mobile.Domain.Application.Configuration;
using Core.Tools.Tasks;

namespace Mobile.Connection.Connection.PipelineFactories
{
    /// <inheritdoc cref="ICIdPipelineFactory" />
    /// <summary>
    /// Factory to create cId pipelines.
    /// </summary>
    [Export(typeof(ICIdPipelineFactory))]
    public class CIdPipelineFactory : ICIdPipelineFactory
    {
        private readonly IMainThreadDispatcher _mainThreadDispatcher;
        private readonly INetworkChannelFactory _networkChannelFactory;
        private readonly IConnectionPipelineHandlerFactory _pipelineHandlerFactory;
        private readonly IProtoMessageMapper _protoMessageMapper;
        private readonly IProtoObjectLogger _protoObjectLogger;
        /// <summary>
        /// Container factory taking a mapper and a logger, so Create can hand the shared mapper to
        /// each new proto-to-proto handler.
        /// </summary>
        private readonly IFactory<IProtoMessageMapper, ILogger, IProtoToProtoMessageHandler> _protoToProtoMessageHandlerFactory;
        private readonly IFactory<IReadLoopInboundHandler> _readLoopInboundOutboundHandlerFactory;
        private readonly ICIdUpgradeToProtobufHandshakeGenerator _upgradeToProtobufHandshakeGenerator;
        private readonly ITaskSchedulersProvider _taskSchedulersProvider;

        public CIdPipelineFactory(
            IFactory<IProtoMessageTypesProvider, IProtoMessageMapper> protoMessageMapperFactory,
            IMainThreadDispatcher mainThreadDispatcher,
            IProtoObjectLogger protoObjectLogger,
            ITaskSchedulersProvider taskSchedulersProvider,
            IFactory<IProtoMessageMapper, ILogger, IProtoToProtoMessageHandler> protoToProtoMessageHandlerFactory,
            INetworkChannelFactory networkChannelFactory,
            IConnectionPipelineHandlerFactory pipelineHandlerFactory,
            IProtoMessageTypesProvider hubProtoMessageTypesProvider,
            IFactory<IReadLoopInboundHandler> readLoopInboundOutboundHandlerFactory,
            ICIdUpgradeToProtobufHandshakeGenerator upgradeToProtobufHandshakeGenerator)
        {
            // Created once here rather than per Create call, so every pipeline from this factory
            // uses the same mapper instance. hubProtoMessageTypesProvider is used only for this
            // and is not kept.
            _protoMessageMapper = protoMessageMapperFactory.Create(hubProtoMessageTypesProvider);

            _mainThreadDispatcher = mainThreadDispatcher;
            _protoObjectLogger = protoObjectLogger;
            _taskSchedulersProvider = taskSchedulersProvider;
            _protoToProtoMessageHandlerFactory = protoToProtoMessageHandlerFactory;
            _networkChannelFactory = networkChannelFactory;
            _pipelineHandlerFactory = pipelineHandlerFactory;
            _readLoopInboundOutboundHandlerFactory = readLoopInboundOutboundHandlerFactory;
            _upgradeToProtobufHandshakeGenerator = upgradeToProtobufHandshakeGenerator;
        }

        public IPipeline Create(
            IInboundHandler finalHandler,
            [SuppressMessage("ReSharper", "UnusedParameter.Local")] LoggerFactory loggerFactory)
        {
            var sentMessageLogHandler = new SentMessageLogHandler(_protoMessageMapper, loggerFactory, _protoObjectLogger);
            var protoToProtoMessageHandler = _protoToProtoMessageHandlerFactory.Create(_protoMessageMapper, loggerFactory.GetLogger<ProtoToProtoMessageHandler>());
            // One EnqueueHandler over the ThreadPool scheduler. The same instance is registered
            // first in both the outbound and the inbound list below.
            var threadPoolEnqueueHandler = new EnqueueHandler(_taskSchedulersProvider.ThreadPool, loggerFactory.GetLogger<EnqueueHandler>());
            var bytesToProtoOrProtoMessageHandler = _pipelineHandlerFactory.CreateBytesToProtoOrProtoMessageHandler(loggerFactory, false);
            var protoMessageToBytesHandler = _pipelineHandlerFactory.CreateProtoMessageToBytesHandler();
            var readLoopInboundOutboundHandler = _readLoopInboundOutboundHandlerFactory.Create();

            var builder = PipelineBuilder.Create();
            // Outbound order is enqueue, sent-message logging, proto-to-proto, then
            // proto-message-to-bytes. The logging handler gets the same mapper as the
            // proto-to-proto handler.
            builder
                .AddOutboundStreamHandler(threadPoolEnqueueHandler)
                .AddOutboundStreamHandler(sentMessageLogHandler)
                .AddOutboundStreamHandler(protoToProtoMessageHandler)
                .AddOutboundStreamHandler(protoMessageToBytesHandler);

            var dispatchToMainThreadHandler = new DispatchToMainThreadHandler(_mainThreadDispatcher);
            // Built from the shared handshake generator and the caller's LoggerFactory. It sits
            // directly after the enqueue handler and ahead of the bytes-to-proto handler in the
            // inbound list.
            var upgradeToProtobufHandshakeHandler = _pipelineHandlerFactory.CreateUpgradeToProtobufHandshakeHandler(_upgradeToProtobufHandshakeGenerator, loggerFactory);
            // Inbound order is enqueue, protobuf-upgrade handshake, bytes-to-proto,
            // received-message logging, read loop, main-thread dispatch, and last the caller's
            // finalHandler. Unlike the sent-message logger, the received-message logger takes no
            // mapper.
            builder
                .AddInboundStreamHandler(threadPoolEnqueueHandler)
                .AddInboundStreamHandler(upgradeToProtobufHandshakeHandler)
                .AddInboundStreamHandler(bytesToProtoOrProtoMessageHandler)
                .AddInboundStreamHandler(new ReceivedMessageLogHandler(loggerFactory, _protoObjectLogger))
                .AddInboundStreamHandler(readLoopInboundOutboundHandler)
                .AddInboundStreamHandler(dispatchToMainThreadHandler)
                .AddInboundStreamHandler(finalHandler);

            // The pipeline is built first because the channel factory takes it. SetNetworkChannel
            // then links the channel back, so the returned pipeline already has its channel.
            var pipeline = builder.Build(loggerFactory.GetLogger<Pipeline>());
            var networkChannel = _networkChannelFactory.Create(pipeline, loggerFactory);
            pipeline.SetNetworkChannel(networkChannel);
            return pipeline;
        }
    }
}
