namespace Mobile.Connection.Handlers;

/// <summary> Handed in by the app. </summary>
public interface IProtoMessageTypesProvider
{
}
