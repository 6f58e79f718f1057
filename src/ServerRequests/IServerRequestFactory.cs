/*
 * Creates server requests for a command id and final inbound handler, or for the disconnected
 * state.
 */
using Mobile.Connection.Handlers.Inbound;

namespace Mobile.Connection.Connection.ServerRequests;

public interface IServerRequestFactory
{
    IServerRequest CreateServerRequest(int? commandId, IFinalInboundHandler finalHandler);

    IServerRequest CreateDisconnectedServerRequest();
}
