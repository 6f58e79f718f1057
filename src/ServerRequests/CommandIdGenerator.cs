/*
 * Hands out command ids 1, 2, 3 and so on; the atomic increment gives concurrent callers distinct
 * values.
 */
using System.Threading;
using Core.Container.Attributes;

namespace Mobile.Connection.Connection.ServerRequests;

[Export(typeof(ICommandIdGenerator))]
public sealed class CommandIdGenerator : ICommandIdGenerator
{
    private int _lastCommandId;

    public int? GetNext()
    {
        return Interlocked.Increment(ref _lastCommandId);
    }
}
