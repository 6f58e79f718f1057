using System;

namespace Mobile.Connection.Handlers;

/// <summary> Handed in by the app. </summary>
public interface IProtoMessageMapper
{
    string GetMessageType(Type type);
}
