/*
 * Supplies command ids for requests; the result type allows null.
 */
namespace Mobile.Connection.Connection.ServerRequests;

public interface ICommandIdGenerator
{
    int? GetNext();
}
