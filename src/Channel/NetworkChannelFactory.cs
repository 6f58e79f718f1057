/*
 * Marked with Export for INetworkChannelFactory. Each Create builds a new NetworkChannel for the
 * given pipeline, all sharing the one SSL connection factory given at construction, with a logger
 * named for NetworkChannel.
 */
using Core.Container.Attributes;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Factories;
using Mobile.Connection.Connection.Pipelines;

namespace Mobile.Connection.Connection.Channel;

[Export(typeof(INetworkChannelFactory))]
public sealed class NetworkChannelFactory : INetworkChannelFactory
{
    private readonly ISslConnectionFactory _sslConnectionFactory;

    public NetworkChannelFactory(ISslConnectionFactory sslConnectionFactory)
    {
        _sslConnectionFactory = sslConnectionFactory;
    }

    public INetworkChannel Create(IPipeline pipeline, LoggerFactory loggerFactory)
    {
        return new NetworkChannel(pipeline, _sslConnectionFactory, loggerFactory.GetLogger<NetworkChannel>());
    }
}
