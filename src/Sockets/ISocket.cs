/*
 * A connected socket that hands out its stream and can be disposed.
 */
using System;
using System.IO;

namespace Mobile.Connection.Connection.Sockets;

public interface ISocket : IDisposable
{
    Stream GetStream();
}
