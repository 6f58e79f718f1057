// The app's side of the hub protocol, handed to the library: one UTF-8 text line per message.
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Core.Protobuf.Common;
using Core.Protobuf.Server.Common;
using Core.Tools.Application.Instrumentation.Log;
using Core.Tools.Extensions;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;
using Mobile.Connection.Handlers;
using Mobile.Connection.Handlers.Inbound;
using Mobile.Connection.Handlers.Outbound;
using Mobile.Connection.Handlers.Outbound.Handshake;
using Mobile.Connection.Log;
using Mobile.Connection.Maintenance;

namespace Mobile.Connection.Example;

/// <summary> Asks whether a nickname may be taken. </summary>
public sealed class NicknameReq(string nickname)
{
    public override string ToString() => nickname;
}

public sealed record HubError(string ErrorCode, string Description) : IErrorResponse;

public sealed class HubMessageTypes : IProtoMessageTypesProvider
{
    public Type[] Types { get; } = { typeof(ProtoProxyPingReq), typeof(NicknameReq) };
}

/// <summary> A hub message type is its class name. </summary>
public sealed class HubMessageMapper(IProtoMessageTypesProvider typesProvider) : IProtoMessageMapper
{
    public string GetMessageType(Type type) => ((HubMessageTypes)typesProvider).Types.Contains(type) ? type.Name : throw new ArgumentException(type.Name);
}

public sealed class HubObjectLogger : IProtoObjectLogger
{
    public string Format(object protoObject) => $"{protoObject.GetType().Name} '{protoObject}'";
}

public sealed class HubHandshakeGenerator : ICIdUpgradeToProtobufHandshakeGenerator
{
    public SendBytesMessage Generate() => HubLineReader.Encode("UPGRADE hub/1");
}

/// <summary> Hands on a message for each line of the received bytes, then the bytes; a line may arrive in parts. </summary>
public abstract class HubLineReader : IInboundHandler
{
    private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
    private readonly StringBuilder _text = new StringBuilder();

    public static SendBytesMessage Encode(string line) => new SendBytesMessage(Encoding.UTF8.GetBytes(line + "\n"));

    public void OnInbound(IPipeline pipeline, IInboundPipelineMessage message, Action<IInboundPipelineMessage> next)
    {
        if (message is ReceivedBytesMessage received)
        {
            var chars = new char[received.Bytes.Count];
            _text.Append(chars, 0, _decoder.GetChars(received.Bytes.Array, received.Bytes.Offset, received.Bytes.Count, chars, 0));
            var lines = _text.ToString().Split('\n');
            _text.Clear().Append(lines[^1]);
            foreach (var line in lines[..^1])
            {
                next(Parse(line));
            }
        }

        next(message);
    }

    protected abstract IInboundPipelineMessage Parse(string line);
}

/// <summary> Sends the handshake once connected. </summary>
public sealed class HubHandshakeHandler(HubHandshakeGenerator generator) : IInboundHandler
{
    public void OnInbound(IPipeline pipeline, IInboundPipelineMessage message, Action<IInboundPipelineMessage> next)
    {
        if (message is ConnectedMessage)
        {
            pipeline.SendOutboundStream(generator.Generate());
        }

        next(message);
    }
}

/// <summary> "WELCOME" authenticates the session; "RES id result" and "ERR id code text" are responses. </summary>
public sealed class HubBytesToMessagesHandler : HubLineReader
{
    protected override IInboundPipelineMessage Parse(string line)
    {
        if (line == "WELCOME")
        {
            return new AuthenticatedMessage();
        }

        var parts = line.Split(' ', 3);
        var error = parts[2].Split(' ', 2);
        var response = parts[0] == "ERR" ? new HubError(error[0], error[1]) : (object)parts[2];
        return new ReceivedResponseOrEventPipelineMessage(response, int.TryParse(parts[1], out var commandId) ? commandId : null);
    }
}

/// <summary> A proto message is written as "commandId type payload", "-" standing for no command id. </summary>
public sealed class HubMessageToBytesHandler : IOutboundHandler
{
    public void OnOutbound(IPipeline pipeline, IOutboundPipelineMessage message, Action<IOutboundPipelineMessage> next)
    {
        next(message is ProtoMessage proto
            ? HubLineReader.Encode($"{proto.CommandId?.ToString() ?? "-"} {proto.MessageType} {proto.Message}")
            : message);
    }
}

public sealed class HubHandlerFactory : IConnectionPipelineHandlerFactory
{
    public IInboundHandler CreateBytesToProtoOrProtoMessageHandler(LoggerFactory loggerFactory, bool isProtoMessageOnly) => new HubBytesToMessagesHandler();

    public IOutboundHandler CreateProtoMessageToBytesHandler() => new HubMessageToBytesHandler();

    public IInboundHandler CreateUpgradeToProtobufHandshakeHandler(ICIdUpgradeToProtobufHandshakeGenerator handshakeGenerator, LoggerFactory loggerFactory) =>
        new HubHandshakeHandler((HubHandshakeGenerator)handshakeGenerator);
}

/// <summary> A request goes out as "PING commandId timestamp"; the echo "PONG commandId timestamp" comes back as the time it took. </summary>
public sealed class HubLatencyHandler : HubLineReader, IAdvancedLatencyOutboundRequestHandler, IAdvancedLatencyInboundRequestHandler
{
    public void OnOutbound(IPipeline pipeline, IOutboundPipelineMessage message, Action<IOutboundPipelineMessage> next)
    {
        next(message is SendRequestMessage request ? Encode($"PING {request.CommandId} {Stopwatch.GetTimestamp()}") : message);
    }

    protected override IInboundPipelineMessage Parse(string line)
    {
        var parts = line.Split(' ');
        return new ReceivedResponseOrEventPipelineMessage(Stopwatch.GetElapsedTime(long.Parse(parts[2])), int.Parse(parts[1]));
    }
}

/// <summary> Tells of the hub's maintenance error code. </summary>
public sealed class HubMaintenance : IMaintenanceErrorResponseEventSource, IMaintenanceModeExitEventSource
{
    public event Action MaintenanceErrorResponseReceived;

    public void RaiseMaintenanceErrorResponseReceivedIfNeeded(string errorCode)
    {
        if (errorCode == "SERVER_MAINTENANCE")
        {
            MaintenanceErrorResponseReceived.Raise();
        }
    }
}
