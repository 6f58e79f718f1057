/*
 * Reads and writes bytes over an encrypted stream, and can be disposed.
 */
using System;

namespace Mobile.Connection.Connection.Sockets;

public interface ISslStream : IDisposable
{
    int Read(byte[] buffer, int offset, int count);

    void Write(byte[] buffer, int offset, int count);
}
