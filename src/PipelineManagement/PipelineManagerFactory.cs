/*
 * Creates pipeline managers bound to one pipeline factory type. Each Create call gets a
 * LoggerFactory for the connection name and passes it, with the held TPipelineFactory instance, to
 * a container factory that produces the IPipelineManager. Every manager from one instance shares
 * that pipeline factory.
 */
using Core.Container;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.PipelineFactories;

namespace Mobile.Connection.Connection.PipelineManagement
{
    /// <inheritdoc cref="IPipelineManagerFactory{TPipelineFactory}" />
    /// <summary>
    /// Factory for <see cref="IPipelineManager"/> creation.
    /// </summary>
    public sealed class PipelineManagerFactory<TPipelineFactory> : IPipelineManagerFactory<TPipelineFactory>
        where TPipelineFactory : IPipelineFactory
    {
        private readonly TPipelineFactory _pipelineFactory;
        private readonly IFactory<LoggerFactory, IPipelineFactory, IPipelineManager> _pipelineManagerFactory;

        public PipelineManagerFactory(
            IFactory<LoggerFactory, IPipelineFactory, IPipelineManager> pipelineManagerFactory,
            TPipelineFactory pipelineFactory)
        {
            _pipelineManagerFactory = pipelineManagerFactory;
            _pipelineFactory = pipelineFactory;
        }

        public IPipelineManager Create(string connectionName)
        {
            // The connection name only selects the LoggerFactory and is not passed to the manager
            // itself.
            return _pipelineManagerFactory.Create(LoggerFactory.GetLoggerFactory(connectionName), _pipelineFactory);
        }
    }
}
