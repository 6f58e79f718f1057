// Stand-in for the maker's protobuf contract assemblies: the common result and error response
// contracts, and the proxy ping request.
namespace Core.Protobuf.Common
{
    public interface IErrorResponse
    {
        string ErrorCode { get; }

        string Description { get; }
    }

    public interface IResultWithResponse
    {
        bool Succeed { get; }

        object Response { get; }
    }
}

namespace Core.Protobuf.Server.Common
{
    public class ProtoProxyPingReq
    {
    }
}
