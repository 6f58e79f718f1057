/*
 * Builds a pipeline that ends in the given final inbound handler and logs through the given
 * factory.
 */
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Pipelines;
using Mobile.Connection.Handlers;

namespace Mobile.Connection.Connection.PipelineFactories;

public interface IPipelineFactory
{
    IPipeline Create(IInboundHandler finalHandler, LoggerFactory loggerFactory);
}
