namespace Mobile.Connection.Handlers.Outbound.Handshake;

/// <summary> Handed in by the app. </summary>
public interface ICIdUpgradeToProtobufHandshakeGenerator
{
}
