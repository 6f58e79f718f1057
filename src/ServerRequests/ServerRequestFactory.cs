/*
 * Builds server requests whose result task is completed by responses reaching the final inbound
 * handler. A live request subscribes before it returns, so a response cannot arrive unseen. The
 * first message with a matching command id unsubscribes the callback and completes the task. A
 * disconnected request is already complete with a null response, which reads as a failure.
 */
using System;
using System.Threading.Tasks;
using Core.Container.Attributes;
using Core.Protobuf.Common;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Handlers.Inbound;

namespace Mobile.Connection.Connection.ServerRequests;

[Export(typeof(IServerRequestFactory))]
public sealed class ServerRequestFactory : IServerRequestFactory
{
    /// <summary> Completes with the first response that reaches the final handler under the command id. </summary>
    public IServerRequest CreateServerRequest(int? commandId, IFinalInboundHandler finalHandler)
    {
        // Continuations run asynchronously, not inline inside the Received callback that sets the
        // result.
        var result = new TaskCompletionSource<IResultWithResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        var responses = finalHandler.On<ReceivedResponseOrEventPipelineMessage>();
        // Declared before it is assigned so the lambda can refer to itself and unsubscribe.
        Action<ReceivedResponseOrEventPipelineMessage> onReceived = null;
        onReceived = message =>
        {
            // Compares nullable ints: id 7 matches only CommandId 7, while a null id matches only
            // messages without one.
            if (message.CommandId == commandId)
            {
                responses.Received -= onReceived;
                result.TrySetResult(new ServerRequestResult(message.ResponseOrEvent));
            }
        };
        responses.Received += onReceived;
        return new ServerRequest(result.Task);
    }

    /// <summary> Fails at once, with no response. </summary>
    public IServerRequest CreateDisconnectedServerRequest()
    {
        return new ServerRequest(Task.FromResult<IResultWithResponse>(new ServerRequestResult(null)));
    }

    private sealed class ServerRequest : IServerRequest
    {
        public ServerRequest(Task<IResultWithResponse> result)
        {
            Result = result;
        }

        public Task<IResultWithResponse> Result { get; }
    }

    /// <summary> An error response, or no response at all, is a failure. </summary>
    private sealed class ServerRequestResult : IResultWithResponse
    {
        public ServerRequestResult(object response)
        {
            Response = response;
        }

        /// <summary>
        /// A HubError response gives false, the string "PONG" gives true, and null gives false.
        /// </summary>
        public bool Succeed => Response != null && !(Response is IErrorResponse);

        public object Response { get; }
    }
}
