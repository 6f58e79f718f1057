/*
 * Builds a connected pipeline manager from the library and the hub protocol types, then drives it.
 * Main starts a local HubServer, makes a CId pipeline factory, wraps it in a manager factory,
 * subscribes to the manager's events, connects, and waits up to 30 seconds for authentication
 * before sending nickname requests. The static NetworkChannelFactory and ReadLoopFactory are
 * shared, so the CId and latency pipeline factories draw their channels from the same SSL
 * connection factory.
 */
using System;
using System.Threading;
using Core.Container;
using Core.Tools.Application.Instrumentation.Log;
using Core.Tools.Tasks;
using Core.Tools.Threading;
using Mobile.Connection.Connection;
using Mobile.Connection.Connection.Channel;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.CId.Translators;
using Mobile.Connection.Connection.Factories;
using Mobile.Connection.Connection.PipelineFactories;
using Mobile.Connection.Connection.PipelineManagement;
using Mobile.Connection.Connection.ServerRequests;
using Mobile.Connection.Extensions;
using Mobile.Connection.Handlers;
using Mobile.Connection.Handlers.Inbound;
using Mobile.Connection.Handlers.InboundAndOutbound.ReadLoop;
using Mobile.Connection.Handlers.Outbound;
using Mobile.Connection.Maintenance;
using Mobile.Domain.Application;
using Mobile.Domain.Connection;
using Stubs;

namespace Mobile.Connection.Example;

/// <summary> Composes the library with the app's hub protocol, as the app's container would. </summary>
public static class Program
{
    /// <summary>
    /// Static field initializers run in textual order, so Configuration must stay above
    /// NetworkChannelFactory, which reads it twice; moved below, it would still be null at that
    /// point.
    /// </summary>
    private static readonly BuildConfiguration Configuration = new BuildConfiguration();

    public static readonly INetworkChannelFactory NetworkChannelFactory =
        new NetworkChannelFactory(new SslEncryptedConnectionFactory(Configuration, new MobileSocketFactory(Configuration)));

    /// <summary>
    /// The lambda makes a fresh ReadLoopInboundHandler each time it is invoked.
    /// </summary>
    public static readonly IFactory<IReadLoopInboundHandler> ReadLoopFactory = new Factory<IReadLoopInboundHandler>(() => new ReadLoopInboundHandler());

    /// <summary>
    /// HubMessageMapper casts its provider to HubMessageTypes and HubHandlerFactory casts the
    /// generator to HubHandshakeGenerator, so the HubMessageTypes and HubHandshakeGenerator given
    /// here cannot be replaced by other implementations without those casts throwing
    /// InvalidCastException.
    /// </summary>
    public static CIdPipelineFactory CreateCIdPipelineFactory(IMainThreadDispatcher mainThreadDispatcher, IFactory<IReadLoopInboundHandler> readLoopFactory)
    {
        return new CIdPipelineFactory(
            new Factory<IProtoMessageTypesProvider, IProtoMessageMapper>(typesProvider => new HubMessageMapper(typesProvider)),
            mainThreadDispatcher,
            new HubObjectLogger(),
            new TaskSchedulersProvider(),
            new Factory<IProtoMessageMapper, ILogger, IProtoToProtoMessageHandler>((mapper, logger) => new ProtoToProtoMessageHandler(mapper, logger)),
            NetworkChannelFactory,
            new HubHandlerFactory(),
            new HubMessageTypes(),
            readLoopFactory,
            new HubHandshakeGenerator());
    }

    /// <summary>
    /// Inbound and outbound each get their own HubLatencyHandler, so the inbound instance keeps its
    /// own partial-line buffer apart from the outbound one; both factories ignore the logger
    /// argument.
    /// </summary>
    public static ServerProxyAdvancedLatencyMeasurePipelineFactory CreateLatencyPipelineFactory()
    {
        return new ServerProxyAdvancedLatencyMeasurePipelineFactory(
            new TaskSchedulersProvider(),
            NetworkChannelFactory,
            ReadLoopFactory,
            new Factory<ILogger, IAdvancedLatencyInboundRequestHandler>(_ => new HubLatencyHandler()),
            new Factory<ILogger, IAdvancedLatencyOutboundRequestHandler>(_ => new HubLatencyHandler()));
    }

    /// <summary>
    /// finalHandlerFactory and commandIdGenerator are made once and captured by the lambda, so
    /// every PipelineManager it builds shares one CommandIdGenerator, while each also gets its own
    /// new HubMaintenance next to the maintenance source passed in.
    /// </summary>
    public static PipelineManagerFactory<ICIdPipelineFactory> CreatePipelineManagerFactory(
        ICIdPipelineFactory pipelineFactory,
        IMaintenanceErrorResponseEventSource maintenanceErrorResponseEventSource)
    {
        var finalHandlerFactory = new Factory<IFinalInboundHandler>(() => new FinalInboundHandler());
        var commandIdGenerator = new CommandIdGenerator();
        return new PipelineManagerFactory<ICIdPipelineFactory>(
            new Factory<LoggerFactory, IPipelineFactory, IPipelineManager>((loggerFactory, factory) => new PipelineManager(
                loggerFactory, factory, finalHandlerFactory, commandIdGenerator, new ServerRequestFactory(), new HubMaintenance(), maintenanceErrorResponseEventSource)),
            pipelineFactory);
    }

    /// <summary>
    /// Returns 1 when authentication does not arrive within 30 seconds, otherwise 0 after the
    /// requests have been made.
    /// </summary>
    public static int Main()
    {
        // The using declaration disposes the server when Main returns, on either path.
        using var hub = new HubServer();
        var pipelineFactory = CreateCIdPipelineFactory(new MainThreadDispatcher(), ReadLoopFactory);
        var manager = CreatePipelineManagerFactory(pipelineFactory, new HubMaintenance()).Create("hub");
        var errorTranslator = new CIdErrorTranslator(new CIdErrorMessageTranslator());
        // Set from the Authenticated handler, which may run on another thread, so Main can block
        // until authentication happens.
        var authenticated = new ManualResetEventSlim();

        // Handlers are attached before Connect so that events raised while connecting are not
        // missed; GetHostOrIp yields "localhost" here because the end point has a host and a null
        // IP.
        manager.Connected += endPoint => Console.WriteLine($"Connected to {endPoint.GetHostOrIp()}:{endPoint.Port}, state {manager.State}");
        manager.Authenticated += () =>
        {
            Console.WriteLine($"Authenticated, state {manager.State}");
            authenticated.Set();
        };
        manager.PipelineMessageReceived += message => Console.WriteLine($"Received #{message.CommandId}: {message.ResponseOrEvent}");
        manager.PipelineFailureMessageReceived += failure => Console.WriteLine("Failure: " + failure.Exception.Message);
        manager.Disconnected += reason => Console.WriteLine($"Disconnected ({reason}), state {manager.State}");

        manager.Connect(new ConnectToEndPointMessage(new ConnectionEndPoint("localhost", null, hub.Port)));
        if (!authenticated.Wait(TimeSpan.FromSeconds(30)))
        {
            return 1;
        }

        Request(manager, errorTranslator, new NicknameReq("alice"));
        // The nickname holds a space; HubMessageToBytesHandler puts the payload last on the line,
        // so the space stays inside it, e.g. "5 NicknameReq al ice!" for command id 5.
        Request(manager, errorTranslator, new NicknameReq("al ice!"));
        manager.Disconnect(DisconnectReason.UserRequest);
        Request(manager, errorTranslator, new NicknameReq("bob"));
        return 0;
    }

    /// <summary>
    /// A null error from the translator means success, so the raw response is printed; otherwise
    /// the translated code and message are. For a NicknameReq, the request prints as its nickname
    /// through ToString.
    /// </summary>
    private static void Request(IPipelineManager manager, ICIdErrorTranslator errorTranslator, object request)
    {
        var result = manager.SendRequest(request).Result.Result;
        var error = errorTranslator.Translate(result);
        Console.WriteLine(error == null
            ? $"'{request}': {result.Response}"
            : $"'{request}': error {error.Code}: {error.Message}");
    }
}
