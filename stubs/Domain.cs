// Stand-in for the maker's mobile domain assemblies: connection errors and states, the build
// configuration with its connect timeouts, and the localized strings (plain English here).
namespace Mobile.Domain.Connection
{
    public class Error(string code, string message)
    {
        public string Code => code;

        public string Message => message;
    }

    public class CIdConnectionError : Error
    {
        public CIdConnectionError() : base("CID_CONNECTION_ERROR", "No connection to the server.")
        {
        }
    }

    public enum ConnectionState
    {
        Disconnected,
        Connected,
        Authenticated
    }

    public enum DisconnectReason
    {
        NetworkError,
        UserRequest
    }
}

namespace Mobile.Domain.Application.Configuration
{
    public interface IBuildConfiguration
    {
        int SocketConnectTimeoutInSeconds { get; }

        int SslStreamAuthenticateTimeoutInSeconds { get; }
    }
}

namespace Mobile.Domain.Application
{
    public class BuildConfiguration : Configuration.IBuildConfiguration
    {
        public int SocketConnectTimeoutInSeconds => 10;

        public int SslStreamAuthenticateTimeoutInSeconds => 10;
    }
}

namespace Mobile.LocalizedStrings
{
    public static class MobileStrings
    {
        public static string HubErrorMessageTranslator_InvalidEmailAddress => "Please enter a valid email address.";
        public static string HubErrorMessageTranslator_EmailAlreadyExists => "An account with this email address already exists.";
        public static string HubErrorMessageTranslator_InvalidCtid => "This username is not valid.";
        public static string HubErrorMessageTranslator_UsernameIsAlreadyTaken => "This username is already taken.";
        public static string HubErrorMessageTranslator_InvalidPassword => "This password is not valid.";
        public static string HubErrorMessageTranslator_InvalidCtidOrPassword => "Wrong username or password.";
        public static string HubErrorMessageTranslator_CtidIsNotConfirmed => "Please confirm your account first.";
    }
}
