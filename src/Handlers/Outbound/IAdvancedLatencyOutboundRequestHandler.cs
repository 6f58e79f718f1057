namespace Mobile.Connection.Handlers.Outbound;

/// <summary> Handed in by the app. </summary>
public interface IAdvancedLatencyOutboundRequestHandler : IOutboundHandler
{
}
