/*
 * Builds a small pipeline around advanced-latency handlers. Outbound messages pass through a
 * shared enqueue handler and an advanced-latency request handler. Inbound messages pass through
 * the same enqueue handler, an advanced-latency inbound handler and the read loop, ending at the
 * caller's finalHandler. Unlike CIdPipelineFactory, it has no proto encoding, message logging,
 * handshake or main-thread dispatch handlers. The network channel is created for the finished
 * pipeline and attached to it before returning.
 */
using System.Diagnostics.CodeAnalysis;
using Core.Container;
using Core.Container.Attributes;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Channel;
using Mobile.Connection.Connection.Pipelines;
using Mobile.Connection.Handlers;
using Mobile.Connection.Handlers.Inbound;
using Mobile.Connection.Handlers.InboundAndOutbound.ReadLoop;
using Mobile.Connection.Handlers.Outbound;
using Core.Tools.Tasks;

namespace Mobile.Connection.Connection.PipelineFactories
{
    /// <inheritdoc cref="IServerProxyAdvancedLatencyMeasurePipelineFactory" />
    /// <summary>
    /// Factory for special pipeline which measures the network latency between server and proxy.
    /// </summary>
    [Export(typeof(IServerProxyAdvancedLatencyMeasurePipelineFactory))]
    public sealed class ServerProxyAdvancedLatencyMeasurePipelineFactory : IServerProxyAdvancedLatencyMeasurePipelineFactory
    {
        private readonly INetworkChannelFactory _networkChannelFactory;
        private readonly IFactory<IReadLoopInboundHandler> _readLoopInboundOutboundHandlerFactory;
        private readonly IFactory<ILogger, IAdvancedLatencyInboundRequestHandler> _advancedLatencyInboundRequestHandlerFactory;
        private readonly IFactory<ILogger, IAdvancedLatencyOutboundRequestHandler> _advancedLatencyOutboundRequestHandlerFactory;
        private readonly ITaskSchedulersProvider _taskSchedulersProvider;

        public ServerProxyAdvancedLatencyMeasurePipelineFactory(
            ITaskSchedulersProvider taskSchedulersProvider,
            INetworkChannelFactory networkChannelFactory,
            IFactory<IReadLoopInboundHandler> readLoopInboundOutboundHandlerFactory,
            IFactory<ILogger, IAdvancedLatencyInboundRequestHandler> advancedLatencyInboundRequestHandlerFactory,
            IFactory<ILogger, IAdvancedLatencyOutboundRequestHandler> advancedLatencyOutboundRequestHandlerFactory)
        {
            _taskSchedulersProvider = taskSchedulersProvider;

            _networkChannelFactory = networkChannelFactory;
            _readLoopInboundOutboundHandlerFactory = readLoopInboundOutboundHandlerFactory;
            _advancedLatencyInboundRequestHandlerFactory = advancedLatencyInboundRequestHandlerFactory;
            _advancedLatencyOutboundRequestHandlerFactory = advancedLatencyOutboundRequestHandlerFactory;
        }

        public IPipeline Create(
            IInboundHandler finalHandler,
            [SuppressMessage("ReSharper", "UnusedParameter.Local")] LoggerFactory loggerFactory)
        {
            // This null logger is used only for the Pipeline itself in Build. The handlers still
            // receive named loggers from loggerFactory.
            var logger = loggerFactory.GetNullLogger();

            // One instance is registered at the head of both the outbound and inbound lists, as in
            // the CId pipeline.
            var threadPoolEnqueueHandler = new EnqueueHandler(_taskSchedulersProvider.ThreadPool, loggerFactory.GetLogger<EnqueueHandler>());
            var readLoopInboundOutboundHandler = _readLoopInboundOutboundHandlerFactory.Create();
            // The outbound and inbound latency handlers come from separate container factories,
            // and each gets a logger named after its interface rather than a concrete type.
            var advancedLatencyRequestHandler = _advancedLatencyOutboundRequestHandlerFactory.Create(loggerFactory.GetLogger<IAdvancedLatencyOutboundRequestHandler>());
            var advancedLatencyInboundRequestHandler = _advancedLatencyInboundRequestHandlerFactory.Create(loggerFactory.GetLogger<IAdvancedLatencyInboundRequestHandler>());

            var builder = PipelineBuilder.Create();
            // There are only two outbound handlers, so messages sent through this pipeline pass no
            // proto-to-bytes conversion here.
            builder
                .AddOutboundStreamHandler(threadPoolEnqueueHandler)
                .AddOutboundStreamHandler(advancedLatencyRequestHandler);

            // finalHandler follows the read loop handler directly, with no dispatch handler
            // between them.
            builder
                .AddInboundStreamHandler(threadPoolEnqueueHandler)
                .AddInboundStreamHandler(advancedLatencyInboundRequestHandler)
                .AddInboundStreamHandler(readLoopInboundOutboundHandler)
                .AddInboundStreamHandler(finalHandler);

            var pipeline = builder.Build(logger);
            // Creating the channel needs the built pipeline, and SetNetworkChannel links it back
            // before the pipeline is handed out.
            var networkChannel = _networkChannelFactory.Create(pipeline, loggerFactory);
            pipeline.SetNetworkChannel(networkChannel);
            return pipeline;
        }
    }
}
