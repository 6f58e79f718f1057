// Stand-in for the hub server: a TLS listener on a loopback port chosen at run time, with a
// self-signed certificate for localhost that it makes. The trusted servers' certificate is in the
// current user's trusted root store while the process runs, so clients keep normal certificate
// validation. It speaks the example's line protocol; each answer is computed from the request.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Stubs;

public sealed class HubServer : IDisposable
{
    private static readonly X509Certificate2 TrustedCertificate = CreateCertificate();
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly ConcurrentBag<TcpClient> _clients = new ConcurrentBag<TcpClient>();
    private readonly X509Certificate2 _certificate;

    /// <summary> Trusted before any server starts: the client's chain engine keeps what it read of the store for a while. </summary>
    static HubServer()
    {
        var publicPart = X509CertificateLoader.LoadCertificate(TrustedCertificate.RawData);
        UseRootStore(store => store.Add(publicPart));
        AppDomain.CurrentDomain.ProcessExit += (_, _) => UseRootStore(store => store.Remove(publicPart));
    }

    public HubServer(bool trusted = true)
    {
        _certificate = trusted ? TrustedCertificate : CreateCertificate();
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptAsync();
    }

    public int Port { get; }

    public void Dispose()
    {
        _listener.Stop();
        foreach (var client in _clients)
        {
            client.Dispose();
        }
    }

    /// <summary>
    /// Welcomes the handshake, echoes "PING x" as "PONG x", and answers a request
    /// "commandId type payload" with "RES commandId result" or "ERR commandId code text".
    /// </summary>
    private static string Answer(string line)
    {
        var parts = line.Split(' ', 3);
        var type = parts.Length == 3 ? parts[1] : null;
        var nicknameIsValid = type == "NicknameReq" && parts[2].Length > 0 && parts[2].All(char.IsLetterOrDigit);
        return line == "UPGRADE hub/1" ? "WELCOME"
            : parts[0] == "PING" ? "PONG " + line.Substring(5)
            : type == "ProtoProxyPingReq" ? $"RES {parts[0]} PONG"
            : nicknameIsValid ? $"RES {parts[0]} Nickname {parts[2]} is free"
            : type == "NicknameReq" ? $"ERR {parts[0]} CH_NICKNAME_INVALID Nickname '{parts[2]}' is not letters and digits"
            : $"ERR {parts[0]} UNKNOWN_REQUEST Cannot answer '{line}'";
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = ECDsa.Create();
        var request = new CertificateRequest($"CN=localhost, OU={Guid.NewGuid()}", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
    }

    private static void UseRootStore(Action<X509Store> action)
    {
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        action(store);
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            var client = await _listener.AcceptTcpClientAsync();
            _clients.Add(client);
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        using (var sslStream = new SslStream(client.GetStream()))
        {
            await sslStream.AuthenticateAsServerAsync(_certificate);
            using var reader = new StreamReader(sslStream, Encoding.UTF8);
            while (await reader.ReadLineAsync() is { } line)
            {
                await sslStream.WriteAsync(Encoding.UTF8.GetBytes(Answer(line) + "\n"));
            }
        }
    }
}
