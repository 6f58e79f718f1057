/*
 * Inbound and outbound messages share one chain of continuations, so a message in either direction
 * waits until every earlier message has finished, even on a scheduler that runs tasks in parallel.
 * A handler's exception is logged inside the task and never faults it, so later messages still
 * run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Core.Tools.Application.Instrumentation.Log;
using Mobile.Connection.Connection.Channel.Messages;
using Mobile.Connection.Connection.Pipelines;

namespace Mobile.Connection.Handlers;

/// <summary> Hands each message on as a task on the scheduler, one after another in the order they came. </summary>
public class EnqueueHandler : IInboundHandler, IOutboundHandler
{
    private readonly TaskScheduler _taskScheduler;
    private readonly ILogger _logger;
    /// <summary>
    /// Reading and replacing _lastTask must happen as one step; two callers chaining off the same
    /// task would run side by side.
    /// </summary>
    private readonly object _lock = new object();
    /// <summary>
    /// Already completed, so the first message runs as soon as the scheduler picks it up.
    /// </summary>
    private Task _lastTask = Task.CompletedTask;

    public EnqueueHandler(TaskScheduler taskScheduler, ILogger logger)
    {
        _taskScheduler = taskScheduler;
        _logger = logger;
    }

    public void OnInbound(IPipeline pipeline, IInboundPipelineMessage message, Action<IInboundPipelineMessage> next)
    {
        Enqueue(() => next(message));
    }

    public void OnOutbound(IPipeline pipeline, IOutboundPipelineMessage message, Action<IOutboundPipelineMessage> next)
    {
        Enqueue(() => next(message));
    }

    private void Enqueue(Action action)
    {
        lock (_lock)
        {
            _lastTask = _lastTask.ContinueWith(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    _logger.Error(exception.ToString());
                }
            }, CancellationToken.None, TaskContinuationOptions.None, _taskScheduler);
        }
    }
}
