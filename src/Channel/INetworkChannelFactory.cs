/*
 * Creates a channel tied to one pipeline, with a logger taken from the given LoggerFactory.
 */
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Pipelines;

namespace Mobile.Connection.Connection.Channel;

public interface INetworkChannelFactory
{
    INetworkChannel Create(IPipeline pipeline, LoggerFactory loggerFactory);
}
