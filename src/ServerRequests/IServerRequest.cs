/*
 * A request whose Result task gives its outcome as an IResultWithResponse.
 */
using System.Threading.Tasks;
using Core.Protobuf.Common;

namespace Mobile.Connection.Connection.ServerRequests;

public interface IServerRequest
{
    Task<IResultWithResponse> Result { get; }
}
