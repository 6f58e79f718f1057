/*
 * Marker for the inbound handler that answers received bytes to the channel.
 */
namespace Mobile.Connection.Handlers.InboundAndOutbound.ReadLoop;

public interface IReadLoopInboundHandler : IInboundHandler
{
}
