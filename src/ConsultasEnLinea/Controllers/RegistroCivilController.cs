/*
 * Receives GET api/RegistroCivil/{cedula}, checks a caller key against the ApiKey setting,
 * validates the number, and relays it to the named "RegistroCivil" HttpClient at
 * infopersona/{cedula}. The upstream body, content type and status code go back unchanged, so
 * callers see the remote service's own errors. Only exceptions are translated, each logged first:
 * a client timeout becomes 504, an HttpRequestException 502, and anything else 500.
 */
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Mvc;
using ConsultasEnLinea.Services;

namespace ConsultasEnLinea.Controllers;

[ApiController]
[Route("api/[controller]")]
public class RegistroCivilController : ControllerBase
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _config;
    private readonly ILogger<RegistroCivilController> _logger;
    private readonly CatalogCacheService _catalogs;

    public RegistroCivilController(
        IHttpClientFactory httpClientFactory,
        IConfiguration config,
        ILogger<RegistroCivilController> logger,
        CatalogCacheService catalogs)
    {
        _httpClientFactory = httpClientFactory;
        _config = config;
        _logger = logger;
        _catalogs = catalogs;
    }

    /// <summary>
    /// Proxy a WS: https://wp.registrocivil.gob.ec/infopersona/{cedula}
    /// Requiere apiKey (cabecera o query param) que se valida contra appsettings:ApiKey
    /// </summary>
    [HttpGet("{cedula}")]
    public async Task<IActionResult> GetAsync(
        string cedula,
        [FromQuery] bool forzarConsulta = false,
        [FromHeader(Name="apiKey")] string? apiKeyHeader = null,
        [FromQuery(Name="apiKey")] string? apiKeyQuery = null,
        CancellationToken ct = default)
    {
        // 1) Validar apiKey interna (cabecera sobre query)
        var presentedKey = string.IsNullOrWhiteSpace(apiKeyHeader) ? apiKeyQuery : apiKeyHeader;
        // A blank or missing setting answers 500 before the caller's key is looked at, so no
        // presented key can ever match an empty one.
        var configured = _config["ApiKey"];

        if (string.IsNullOrWhiteSpace(configured))
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "ApiKey no configurada en appsettings." });

        // This is an ordinal, case-sensitive match. A non-blank header wins, so a wrong header
        // fails even when the query value is right.
        if (string.IsNullOrWhiteSpace(presentedKey) || !string.Equals(presentedKey, configured))
            return Unauthorized(new { error = "apiKey inválida o ausente." });

        // 2) Validar cédula
        if (string.IsNullOrWhiteSpace(cedula))
            return BadRequest(new { error = "El parámetro 'cedula' es requerido." });

        cedula = cedula.Trim();
        // The value is trimmed first, so " 1712345678 " passes and is forwarded trimmed.
        // char.IsDigit also accepts non-ASCII decimal digits. Lengths 9 or 11 fail the length
        // test.
        if (!cedula.All(char.IsDigit) || (cedula.Length != 10 && cedula.Length != 13))
            return BadRequest(new { error = "El número debe ser 10 (cédula) o 13 (RUC) dígitos." });

        // 3) Llamar a RC
        try
        {
            var client = _httpClientFactory.CreateClient("RegistroCivil");
            var relative = $"infopersona/{cedula}";

            // The relative URI resolves against the named client's base address. Without one,
            // SendAsync throws InvalidOperationException, which ends in the 500 handler.
            using var req = new HttpRequestMessage(HttpMethod.Get, relative);
            req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // SendAsync does not throw on 4xx or 5xx, so those statuses flow through to the
            // ContentResult unchanged.
            var rsp = await client.SendAsync(req, ct);

            // Leer crudo y devolver tal cual

            string contentType = rsp.Content.Headers.ContentType?.ToString() ?? "application/json; charset=utf-8";
            var raw = await rsp.Content.ReadAsStringAsync(ct);
            return new ContentResult
            {
                Content = raw,
                ContentType = contentType,
                StatusCode = (int)rsp.StatusCode
            };
        }
        catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
        {
            // The filter separates an HttpClient timeout from the caller's own cancellation. When
            // ct is cancelled, the exception skips this block and reaches the general handler,
            // which answers 500.
            _logger.LogError(ex, "Timeout consultando servicio externo.");
            return StatusCode(StatusCodes.Status504GatewayTimeout, new { error = "Timeout consultando servicio externo." });
        }
        catch (HttpRequestException httpEx)
        {
            _logger.LogError(httpEx, "Error HTTP consultando servicio externo.");
            return StatusCode(StatusCodes.Status502BadGateway, new { error = "Error al consultar servicio externo.", detail = httpEx.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error inesperado.");
            return StatusCode(StatusCodes.Status500InternalServerError, new { error = "Error inesperado.", detail = ex.Message });
        }
    }
}
