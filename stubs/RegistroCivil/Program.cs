// Stand-in for the civil-registry web service (Registro Civil del Ecuador), which can't be reached
// here. It answers GET /infopersona/{cedula} with that person's record from personas.json beside
// this file, and 404 with a JSON error for a cédula that the file doesn't hold.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();

// Names such as IÑAQUITO are sent as UTF-8 text, not as \u escapes.
var texto = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var personas = JsonNode.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "personas.json")))!
    .AsArray()
    .ToDictionary(p => (string)p!["cedula"]!, p => p!.ToJsonString(texto));

app.MapGet("/infopersona/{cedula}", (string cedula) =>
    personas.TryGetValue(cedula, out var persona)
        ? Results.Content(persona, "application/json; charset=utf-8")
        : Results.NotFound(new { error = $"No existe registro para la cédula {cedula}." }));

app.Run();
