/*
 * Tests the error translator, the socket factory and the TLS connection factory directly, against
 * a plain listener and the HubServer. The HubServer's shared certificate passes normal validation,
 * while the fresh one made for HubServer(false) makes the handshake fail.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using Core.Protobuf.Common;
using Mobile.Connection.Connection.CId.Translators;
using Mobile.Connection.Connection.Factories;
using Mobile.Connection.Example;
using Mobile.Domain.Application;
using Mobile.Domain.Connection;
using Mobile.LocalizedStrings;
using Stubs;
using Xunit;

namespace Mobile.Connection.Tests;

public class ConnectionTests
{
    private static readonly BuildConfiguration Configuration = new BuildConfiguration();
    private readonly MobileSocketFactory _socketFactory = new MobileSocketFactory(Configuration);

    /// <summary>
    /// A minimal result the translator can read: Succeed plus any response object.
    /// </summary>
    private sealed record Result(bool Succeed, object Response) : IResultWithResponse;

    [Fact]
    public void ErrorTranslatorGivesNullTheConnectionErrorOrTheUserText()
    {
        var translator = new CIdErrorTranslator(new CIdErrorMessageTranslator());

        Assert.Null(translator.Translate(new Result(true, "ok")));
        // A failed result whose response is not an error response becomes the generic connection
        // error.
        Assert.IsType<CIdConnectionError>(translator.Translate(new Result(false, "no error response")));
        var known = translator.Translate(new Result(false, new HubError("CH_CTID_NOT_FOUND", "no such ctid")));
        // A known code keeps its code but gets the localized text instead of the server's.
        Assert.Equal(("CH_CTID_NOT_FOUND", MobileStrings.HubErrorMessageTranslator_InvalidCtidOrPassword), (known.Code, known.Message));
        // An unknown code falls back to the server's own description.
        Assert.Equal("server text", translator.Translate(new Result(false, new HubError("OTHER", "server text"))).Message);
    }

    [Fact]
    public void SocketFactoryConnectsByHostNameAndThrowsWithNoListener()
    {
        // FreePort has stopped its listener, so the connect is refused.
        Assert.ThrowsAny<SocketException>(() => _socketFactory.CreateSocket(Given.Localhost(Given.FreePort())));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (_socketFactory.CreateSocket(Given.Localhost(((IPEndPoint)listener.LocalEndpoint).Port)))
        {
            listener.AcceptSocket().Dispose();
        }
    }

    [Fact]
    public void SslConnectionWritesToATrustedServerAndRefusesAnUntrustedOne()
    {
        var sslConnectionFactory = new SslEncryptedConnectionFactory(Configuration, _socketFactory);
        using (var stream = sslConnectionFactory.Connect(Given.Localhost(new HubServer().Port)))
        {
            // Nine bytes: the hub answers "PING 1 2" and a newline with "PONG 1 2" and a newline,
            // also nine bytes.
            stream.Write(Encoding.UTF8.GetBytes("PING 1 2\n"), 0, 9);
            var answer = new byte[9];
            Assert.Equal("PONG 1 2\n", Encoding.UTF8.GetString(answer, 0, stream.Read(answer, 0, 9)));
        }

        Assert.Throws<AuthenticationException>(() => sslConnectionFactory.Connect(Given.Localhost(new HubServer(false).Port)));
    }
}
