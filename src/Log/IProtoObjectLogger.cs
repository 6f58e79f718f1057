namespace Mobile.Connection.Log;

/// <summary> Handed in by the app. </summary>
public interface IProtoObjectLogger
{
    string Format(object protoObject);
}
