/*
 * Collects inbound and outbound handlers through chained calls and builds a Pipeline that runs
 * each side in the order they were added. Build passes array copies, so handlers added later do
 * not reach pipelines already built.
 */
using System.Collections.Generic;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Handlers;

namespace Mobile.Connection.Connection.Pipelines;

public class PipelineBuilder
{
    private readonly List<IInboundHandler> _inboundHandlers = new List<IInboundHandler>();
    private readonly List<IOutboundHandler> _outboundHandlers = new List<IOutboundHandler>();

    public static PipelineBuilder Create()
    {
        return new PipelineBuilder();
    }

    public PipelineBuilder AddOutboundStreamHandler(IOutboundHandler handler)
    {
        _outboundHandlers.Add(handler);
        return this;
    }

    public PipelineBuilder AddInboundStreamHandler(IInboundHandler handler)
    {
        _inboundHandlers.Add(handler);
        return this;
    }

    public Pipeline Build(ILogger logger)
    {
        return new Pipeline(_inboundHandlers.ToArray(), _outboundHandlers.ToArray(), logger);
    }
}
