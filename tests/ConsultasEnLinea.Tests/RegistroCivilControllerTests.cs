/*
 * Exercises the lookup endpoint end to end by building a fresh in-process host for each test, with
 * in-memory settings layered over the program's own configuration. Upstream replaces the primary
 * handler of the "RegistroCivil" client, records each outgoing request and returns a canned or
 * delayed answer. This lets tests check what was relayed and whether the registry was called at
 * all. The tests that send CHANGE_ME and leave ApiKey unset rely on the program's configured key
 * being that value.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ConsultasEnLinea.Tests;

/// <summary>
/// GET /api/RegistroCivil/{cedula} through the whole service; the civil registry is played by a
/// handler given to the "RegistroCivil" client, or by a closed port on 127.0.0.1.
/// </summary>
public class RegistroCivilControllerTests
{
    private const string Persona = "{\"cedula\":\"1712345678\",\"nombre\":\"PEREZ LOPEZ JUAN CARLOS\"}";

    /// <summary>
    /// The primary-constructor delegate decides each response. Requests lets a test assert that the
    /// registry was called exactly once, with which URI, or not at all.
    /// </summary>
    private sealed class Upstream(Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> answer)
        : HttpMessageHandler
    {
        public List<HttpRequestMessage> Requests { get; } = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Requests.Add(request);
            return answer(request, ct);
        }
    }

    /// <summary>
    /// StringContent with Encoding.UTF8 adds a charset parameter, so "text/json" goes out as
    /// "text/json; charset=utf-8". The relay test expects exactly that value back.
    /// </summary>
    private static Upstream Answering(HttpStatusCode status, string body, string mediaType = "application/json") =>
        new((_, _) => Task.FromResult(new HttpResponseMessage(status)
        {
            Content = new StringContent(body, Encoding.UTF8, mediaType)
        }));

    private static HttpClient Service(Upstream? upstream, params (string Key, string Value)[] settings)
    {
        var values = new Dictionary<string, string?> { ["ExternalService:BaseUrl"] = "http://registro.test/wsc/" };
        foreach (var (key, value) in settings) values[key] = value;

        var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
        {
            b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(values));
            // With no upstream the client keeps its real handler, so a connection really is
            // attempted.
            if (upstream != null)
                b.ConfigureServices(s => s.AddHttpClient("RegistroCivil").ConfigurePrimaryHttpMessageHandler(() => upstream));
        });
        return factory.CreateClient();
    }

    private static Task<HttpResponseMessage> Get(HttpClient client, string path, string? header)
    {
        var req = new HttpRequestMessage(HttpMethod.Get, path);
        if (header != null) req.Headers.Add("apiKey", header);
        return client.SendAsync(req);
    }

    /// <summary>
    /// The key is accepted from the apiKey header or from the query string. In the third case the
    /// header wins over a wrong query value.
    /// </summary>
    [Theory]
    [InlineData("CHANGE_ME", null)]
    [InlineData(null, "CHANGE_ME")]
    [InlineData("CHANGE_ME", "otra")]
    public async Task Lookup_RelaysTheRegistryAnswer(string? header, string? query)
    {
        var upstream = Answering(HttpStatusCode.OK, Persona, "text/json");
        var client = Service(upstream);

        var path = "/api/RegistroCivil/1712345678" + (query == null ? "" : "?apiKey=" + query);
        var rsp = await Get(client, path, header);

        Assert.Equal(HttpStatusCode.OK, rsp.StatusCode);
        Assert.Equal(Persona, await rsp.Content.ReadAsStringAsync());
        Assert.Equal("text/json; charset=utf-8", rsp.Content.Headers.ContentType!.ToString());
        var sent = Assert.Single(upstream.Requests);
        Assert.Equal("http://registro.test/wsc/infopersona/1712345678", sent.RequestUri!.ToString());
    }

    /// <summary>
    /// An empty configured key gives 500. A missing header or one differing only in case gives 401.
    /// In every case the registry is never called.
    /// </summary>
    [Theory]
    [InlineData("", "CHANGE_ME", HttpStatusCode.InternalServerError)]
    [InlineData("CHANGE_ME", null, HttpStatusCode.Unauthorized)]
    [InlineData("CHANGE_ME", "change_me", HttpStatusCode.Unauthorized)]
    public async Task Lookup_ChecksTheConfiguredKey(string configured, string? header, HttpStatusCode expected)
    {
        var upstream = Answering(HttpStatusCode.OK, Persona);
        var client = Service(upstream, ("ApiKey", configured));

        var rsp = await Get(client, "/api/RegistroCivil/1712345678", header);

        Assert.Equal(expected, rsp.StatusCode);
        Assert.Empty(upstream.Requests);
    }

    /// <summary>
    /// %20%20 decodes to two spaces, which are blank once trimmed. The other two cases have a
    /// letter and only nine digits. All are rejected before any upstream call.
    /// </summary>
    [Theory]
    [InlineData("%20%20")]
    [InlineData("17123456a8")]
    [InlineData("171234567")]
    public async Task Lookup_RejectsWhatIsNotACedulaOrRuc(string cedula)
    {
        var upstream = Answering(HttpStatusCode.OK, Persona);

        var rsp = await Get(Service(upstream), "/api/RegistroCivil/" + cedula, "CHANGE_ME");

        Assert.Equal(HttpStatusCode.BadRequest, rsp.StatusCode);
        Assert.Empty(upstream.Requests);
    }

    /// <summary>
    /// The surrounding spaces are trimmed before forwarding. A 13-digit RUC is sent unchanged.
    /// </summary>
    [Theory]
    [InlineData("%201712345678%20", "1712345678")]
    [InlineData("1712345678001", "1712345678001")]
    public async Task Lookup_AcceptsTrimmedCedulaAndRuc(string cedula, string sent)
    {
        var upstream = Answering(HttpStatusCode.OK, Persona);

        var rsp = await Get(Service(upstream), "/api/RegistroCivil/" + cedula, "CHANGE_ME");

        Assert.Equal(HttpStatusCode.OK, rsp.StatusCode);
        Assert.EndsWith("/infopersona/" + sent, Assert.Single(upstream.Requests).RequestUri!.ToString());
    }

    [Fact]
    public async Task Lookup_RelaysARegistry404()
    {
        var upstream = Answering(HttpStatusCode.NotFound, "{\"error\":\"no existe\"}");

        var rsp = await Get(Service(upstream), "/api/RegistroCivil/1712345679", "CHANGE_ME");

        Assert.Equal(HttpStatusCode.NotFound, rsp.StatusCode);
        Assert.Equal("{\"error\":\"no existe\"}", await rsp.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Lookup_UnreachableRegistryGives502()
    {
        // Port 0 makes the OS choose a free port. Stopping the listener leaves nothing on that
        // port, so the connection is refused and the service should answer 502.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var client = Service(null, ("ExternalService:BaseUrl", $"http://127.0.0.1:{port}/"));

        var rsp = await Get(client, "/api/RegistroCivil/1712345678", "CHANGE_ME");

        Assert.Equal(HttpStatusCode.BadGateway, rsp.StatusCode);
    }

    [Fact]
    public async Task Lookup_SlowRegistryGives504()
    {
        // The delay honours the token, so it ends when the service gives up after the 1-second
        // timeout set below, well before 10 seconds.
        var upstream = new Upstream(async (_, ct) =>
        {
            await Task.Delay(TimeSpan.FromSeconds(10), ct);
            return new HttpResponseMessage(HttpStatusCode.OK);
        });
        var client = Service(upstream, ("ExternalService:TimeoutSeconds", "1"));

        var rsp = await Get(client, "/api/RegistroCivil/1712345678", "CHANGE_ME");

        Assert.Equal(HttpStatusCode.GatewayTimeout, rsp.StatusCode);
    }
}
