/*
 * Pipeline factory type for pipelines that measure latency; it adds no members.
 */
namespace Mobile.Connection.Connection.PipelineFactories;

public interface IServerProxyAdvancedLatencyMeasurePipelineFactory : IPipelineFactory
{
}
