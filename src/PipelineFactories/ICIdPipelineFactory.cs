/*
 * Pipeline factory type for the CId connection; it adds no members.
 */
namespace Mobile.Connection.Connection.PipelineFactories;

public interface ICIdPipelineFactory : IPipelineFactory
{
}
