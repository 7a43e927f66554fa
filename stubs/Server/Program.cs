// IxsaZo.Server: a small working replacement of the streaming service, for local runs and tests.
// It answers the REST API that the app's IxsaZoAPI calls (/v1/ping, /v1/{networkKey}/...), with
// content from data.json and members, sessions and everything they do held in memory, and serves
// the tracks' audio and the channels' Icecast streams (silent MPEG frames, ICY metadata).
//
//   dotnet run --project stubs/Server -- http://127.0.0.1:5080
//   dotnet run --project stubs/Server -- https://127.0.0.1:5080 [CERTIFICATE-FILE]
//
// With an https URL it listens with TLS, with a certificate made at start for its loopback address
// and written (PEM) to CERTIFICATE-FILE, by default loopback-certificate.pem beside the server.
//
// Tests start it in-process: `var server = await Program.StartAsync();` listens on a free loopback
// port, `Program.Address(server)` is its base URL, `await server.StopAsync()` ends it.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace IxsaZo.Server;

public static class Program
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    public static async Task Main(string[] args)
    {
        var server = await StartAsync(args.FirstOrDefault() ?? DefaultUrl,
            args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "loopback-certificate.pem"));
        Console.WriteLine($"IxsaZo.Server listening on {Address(server)}");
        await server.WaitForShutdownAsync();
    }

    /// <summary>
    /// Starts a server on url (port 0 picks a free port), its content loaded afresh and its
    /// schedule counted from now; an https url gets a certificate for its host, written to
    /// certificateFile.
    /// </summary>
    public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0", string certificateFile = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        var uri = new Uri(url);
        if (uri.Scheme == Uri.UriSchemeHttps)
        {
            var certificate = LoopbackCertificate(IPAddress.Parse(uri.Host));
            File.WriteAllText(certificateFile, certificate.ExportCertificatePem());
            builder.WebHost.UseKestrelHttpsConfiguration();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
        }
        builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
        var app = builder.Build();

        // Requests that read or change the members' state are served one at a time; the media
        // (long-lived streams) are not, and touch no state.
        var gate = new SemaphoreSlim(1);
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path;
            if (path.StartsWithSegments("/streams") || path.StartsWithSegments("/v1/assets"))
            {
                await next();
                return;
            }
            await gate.WaitAsync(context.RequestAborted);
            try { await next(); }
            finally { gate.Release(); }
        });

        var catalog = Catalog.Load(DateTimeOffset.UtcNow);
        new Api(catalog, new State(catalog), () => DateTimeOffset.UtcNow).Map(app);
        await app.StartAsync();
        return app;
    }

    /// <summary>A self-signed server certificate for the loopback address, valid for a day.</summary>
    static X509Certificate2 LoopbackCertificate(IPAddress address)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={address}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(address);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        var now = DateTimeOffset.UtcNow;
        return request.CreateSelfSigned(now.AddMinutes(-5), now.AddDays(1));
    }

    /// <summary>The base URL the server listens on, such as http://127.0.0.1:41234.</summary>
    public static string Address(WebApplication server) =>
        server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
}
