/*
 * Configures and starts an ASP.NET Core web API. Services are registered on the builder, the app
 * is built, the middleware is added in order, and Run blocks while serving requests. The file also
 * defines a linq2db PostgreSQL connection over person, API key and catalog tables. It adds a
 * catalog service that turns a name into its database id through a per-catalog map in the shared
 * memory cache, falling back to a query and then an insert on a miss.
 */
using ConsultasEnLinea.Models;
using ConsultasEnLinea.Services;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.OpenApi.Models;
using Npgsql;
using SecureHybridCryptoAPI.Data;
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Text.Json.Serialization;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();

// The CORS policy below allows only these exact origins, schemes and ports; a browser page served
// from any other origin gets no CORS headers.
var allowedOrigins = new[]
{
    "https://dalvovan.example",
    "https://www.dalvovan.example",
    "https://api.dalvovan.example",
    "http://localhost:3000",
    "http://localhost:4200",
    "http://localhost:5173"
};

builder.Services.AddCors(o =>
{
    o.AddPolicy("DalvovanPolicy", p =>
    {
        p.WithOrigins(allowedOrigins).AllowAnyHeader().AllowAnyMethod();
    });
});

builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen(c =>
{
    c.SwaggerDoc("v1", new OpenApiInfo { Title = "ConsultasEnLinea", Version = "v1" });
    // Declares the apiKey header scheme shown in the Swagger UI. The requirement below references
    // it by the Id "ApiKey", which must match this definition name.
    c.AddSecurityDefinition("ApiKey", new OpenApiSecurityScheme
    {
        Description = "Ingresa tu apiKey en el header 'apiKey' (también admite query ?apiKey=...)",
        Type = SecuritySchemeType.ApiKey,
        Name = "apiKey",
        In = ParameterLocation.Header
    });
    // Applies that scheme to every operation in the generated document, so the UI sends the
    // entered key with each call; the empty array means no scopes.
    c.AddSecurityRequirement(new OpenApiSecurityRequirement
    {
        {
            new OpenApiSecurityScheme
            {
                Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "ApiKey" }
            },
            Array.Empty<string>()
        }
    });
});

// Code that asks the client factory for "RegistroCivil" gets this base address and timeout; the
// plain AddHttpClient below yields unnamed clients with neither.
builder.Services.AddHttpClient("RegistroCivil", (sp, client) =>
{
    var config = sp.GetRequiredService<IConfiguration>();
    var baseUrl = config["ExternalService:BaseUrl"] ?? "https://saccs.acess.gob.ec/wsc/registrocivil/";
    client.BaseAddress = new Uri(baseUrl);
    // A non-numeric TimeoutSeconds value throws FormatException when the client is created, not at
    // startup.
    client.Timeout = TimeSpan.FromSeconds(Convert.ToInt32(config["ExternalService:TimeoutSeconds"] ?? "30"));
});

builder.Services.AddMemoryCache();
builder.Services.AddHttpClient();
// Scoped, so each request gets its own connection and the container disposes it when the request
// ends; CatalogCacheService shares that instance within the request.
builder.Services.AddScoped<AppDataConnection>();
builder.Services.AddScoped<CatalogCacheService>();

var app = builder.Build();

// Swagger is exposed outside Development only when SWAGGER__ENABLED (the setting SWAGGER:ENABLED)
// equals "true", ignoring case.
if (app.Environment.IsDevelopment() ||
    string.Equals(app.Configuration["SWAGGER:ENABLED"], "true", StringComparison.OrdinalIgnoreCase))
{
    app.UseSwagger();
    app.UseSwaggerUI();
}

// Runs before HTTPS redirection, so the client IP and scheme that a proxy reports in
// X-Forwarded-For and X-Forwarded-Proto are applied first.
app.UseForwardedHeaders(new ForwardedHeadersOptions
{
    ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto
});

app.UseHttpsRedirection();
app.UseCors("DalvovanPolicy");
app.MapControllers();
app.Run();

public readonly record struct Age(int Years, int Months, int Days);

namespace SecureHybridCryptoAPI.Data
{
    /// <summary>
    /// A linq2db connection opened with the PostgreSQL provider and a fixed connection string. Each
    /// table property returns a query source, and SQL runs only when a query over it is enumerated
    /// or executed.
    /// </summary>
    public class AppDataConnection : DataConnection
    {
        public AppDataConnection()
            : base("PostgreSQL", "Host=localhost;Username=postgres;Password=CHANGE_ME;Database=servicioconsultas")
        { }

        public ITable<ConsultaPersona> Personas => this.GetTable<ConsultaPersona>();
        public ITable<ApiKeyEmpresa> ApiKeys => this.GetTable<ApiKeyEmpresa>();


        public ITable<Genero> Generos => this.GetTable<Genero>();
        public ITable<EstadoCivil> EstadosCiviles => this.GetTable<EstadoCivil>();
        public ITable<Nacionalidad> Nacionalidades => this.GetTable<Nacionalidad>();
        public ITable<Instruccion> Instrucciones => this.GetTable<Instruccion>();
        public ITable<Profesion> Profesiones => this.GetTable<Profesion>();
        public ITable<Condicion> Condiciones => this.GetTable<Condicion>();
        public ITable<HistorialConyuge> HistorialConyugues =>
        this.GetTable<HistorialConyuge>();


    }
}

namespace ConsultasEnLinea
{
    /// <summary>
    /// Modelo WeatherForecast
    /// </summary>
    public class WeatherForecast
    {
        /// <summary>
        /// Fecha del pronóstico
        /// </summary>
        public DateOnly Date { get; set; }

        /// <summary>
        /// Temperatura en grados Celsius
        /// </summary>
        public int TemperatureC { get; set; }

        /// <summary>
        /// Temperatura calculada en Fahrenheit
        /// </summary>
        public int TemperatureF => 32 + (int)(TemperatureC / 0.5556);

        /// <summary>
        /// Resumen descriptivo del clima
        /// </summary>
        public string Summary { get; set; }
    }
}

namespace ConsultasEnLinea.Services
{

    /// <summary>
    /// A scoped service whose _db belongs to the current request, while _cache is the app-wide
    /// memory cache. The maps stored in the cache outlive the request and are shared by all
    /// requests.
    /// </summary>
    public class CatalogCacheService
    {
        private readonly IMemoryCache _cache;
        private readonly AppDataConnection _db;

        private readonly TimeSpan _ttl = TimeSpan.FromHours(1);

        public CatalogCacheService(IMemoryCache cache, AppDataConnection db)
        {
            _cache = cache;
            _db = db;
        }

        /// <summary>
        /// Each public method pairs one cache key with one table. For example,
        /// GetOrCreateGeneroId("F") checks the "generos" map and inserts a Genero row only when
        /// neither the map nor the table has "F".
        /// </summary>
        public int GetOrCreateGeneroId(string nombre) =>
            GetOrCreateId("generos", nombre, () => _db.Generos, n => new Genero { Nombre = nombre });

        public int GetOrCreateEstadoCivilId(string nombre) =>
            GetOrCreateId("estados_civiles", nombre, () => _db.EstadosCiviles, n => new EstadoCivil { Nombre = nombre });

        public int GetOrCreateNacionalidadId(string nombre) =>
            GetOrCreateId("nacionalidades", nombre, () => _db.Nacionalidades, n => new Nacionalidad { Nombre = nombre });

        public int GetOrCreateInstruccionId(string nombre) =>
            GetOrCreateId("instrucciones", nombre, () => _db.Instrucciones, n => new Instruccion { Nombre = nombre });

        public int GetOrCreateProfesionId(string nombre) =>
            GetOrCreateId("profesiones", nombre, () => _db.Profesiones, n => new Profesion { Nombre = nombre });

        public int GetOrCreateCondicionId(string nombre) =>
            GetOrCreateId("condiciones", nombre, () => _db.Condiciones, n => new Condicion { Nombre = nombre });

        // Busca y crea en DB si no existe
        private int GetOrCreateId<T>(string cacheKey, string nombre, Func<ITable<T>> tabla, Func<string, T> factory)
            where T : class, ICatalogo
        {
            // Loads the whole catalog table as a name-to-id map once per cache key, in a
            // ConcurrentDictionary because concurrent requests read and write it. A duplicate name
            // in the table makes ToDictionary throw.
            var lookup = _cache.GetOrCreate(cacheKey, entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = _ttl;
                return new ConcurrentDictionary<string, int>(tabla().ToDictionary(x => x.Nombre ?? "", x => x.Id));
            });

            if (lookup == null) return 0;

            if (lookup.TryGetValue(nombre ?? "", out int id))
                return id;

            // On a map miss, the table is queried again to pick up rows inserted since the map was
            // loaded that the map has not seen.
            var existente = tabla()
            .FirstOrDefault(x => x.Nombre == nombre);

            if (existente != null)
            {
                id = existente.Id;
                lookup[nombre ?? ""] = id;
                return id;
            }

            // No existe — crear nuevo registro en DB
            var nuevo = factory(nombre ?? "");
            // Inserts into the mapped table name and returns the generated identity. When a
            // concurrent miss inserted the same name first, the unique nombre rejects this row and
            // the stored one is used.
            try
            {
                id = _db.InsertWithInt32Identity(nuevo, tabla().TableName);
            }
            catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.UniqueViolation)
            {
                id = tabla().First(x => x.Nombre == nombre).Id;
            }
          
            // Caches the id from either the insert or the lost race, so later calls skip the
            // database.
            lookup[nombre ?? ""] = id;
            return id;
        }
    }
}

namespace ConsultasEnLinea.Models
{
    /// <summary>
    /// Catalog entity for condiciones; implementing ICatalogo lets GetOrCreateId read its Id and
    /// Nombre.
    /// </summary>
    [Table(Name = "condiciones")]
    public class Condicion : ICatalogo
    {
        [PrimaryKey, Identity]
        [Column(Name = "id")]
        public int Id { get; set; }

        [Column(Name = "nombre")]
        public string Nombre { get; set; }
    }
}
