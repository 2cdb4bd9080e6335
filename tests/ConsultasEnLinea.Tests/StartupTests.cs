/*
 * Starts the program through WebApplicationFactory and checks how Program.cs sets up Swagger and
 * CORS. Swagger is served in the factory's default Development environment, and in Production only
 * with SWAGGER:ENABLED set. A CORS preflight gets an Allow-Origin header only for a listed origin.
 */
using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace ConsultasEnLinea.Tests;

/// <summary>
/// The start as Program.cs joins it: Swagger by environment and setting, and the CORS policy.
/// </summary>
public class StartupTests
{
    [Fact]
    public async Task Swagger_InDevelopment_ListsTheLookupAndTheApiKeyScheme()
    {
        using var factory = new WebApplicationFactory<Program>();
        var json = await factory.CreateClient().GetStringAsync("/swagger/v1/swagger.json");

        Assert.Contains("/api/RegistroCivil/{cedula}", json);
        Assert.Contains("\"securitySchemes\"", json);
        Assert.Contains("\"apiKey\"", json);
    }

    [Theory]
    [InlineData(null, HttpStatusCode.NotFound)]
    [InlineData("true", HttpStatusCode.OK)]
    public async Task Swagger_InProduction_OnlyWithSwaggerEnabled(string? enabled, HttpStatusCode expected)
    {
        using var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
        {
            b.UseEnvironment("Production");
            // Without the setting Production serves no Swagger document and answers 404.
            if (enabled != null) b.UseSetting("SWAGGER:ENABLED", enabled);
        });
        var rsp = await factory.CreateClient().GetAsync("/swagger/v1/swagger.json");

        Assert.Equal(expected, rsp.StatusCode);
    }

    [Theory]
    [InlineData("http://localhost:4200", true)]
    [InlineData("http://evil.example", false)]
    public async Task Cors_AnswersOnlyListedOrigins(string origin, bool allowed)
    {
        using var factory = new WebApplicationFactory<Program>();
        // An OPTIONS request carrying Origin and Access-Control-Request-Method is a preflight. An
        // allowed origin is echoed back once, and a rejected one gets no
        // Access-Control-Allow-Origin header.
        using var req = new HttpRequestMessage(HttpMethod.Options, "/api/RegistroCivil/1712345678");
        req.Headers.Add("Origin", origin);
        req.Headers.Add("Access-Control-Request-Method", "GET");
        var rsp = await factory.CreateClient().SendAsync(req);

        Assert.Equal(allowed, rsp.Headers.TryGetValues("Access-Control-Allow-Origin", out var values));
        if (allowed) Assert.Equal(origin, Assert.Single(values!));
    }
}
