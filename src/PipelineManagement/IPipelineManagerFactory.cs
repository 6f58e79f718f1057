/*
 * Makes a pipeline manager for a named connection, bound to one pipeline factory type.
 */
using Mobile.Connection.Connection.PipelineFactories;

namespace Mobile.Connection.Connection.PipelineManagement;

public interface IPipelineManagerFactory<TPipelineFactory> where TPipelineFactory : IPipelineFactory
{
    IPipelineManager Create(string connectionName);
}
