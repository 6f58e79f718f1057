namespace Mobile.Connection.Handlers.Inbound;

/// <summary> Handed in by the app. </summary>
public interface IAdvancedLatencyInboundRequestHandler : IInboundHandler
{
}
