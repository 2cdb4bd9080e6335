/*
 * Runs the program's catalog and record storage against a real database, using services taken from
 * a WebApplicationFactory scope. CatalogCacheService has to return one id for each name: the same
 * id on repeated calls, from a fresh cache, and under concurrent misses, with each catalog writing
 * to its own table. The person and spouse-history tests check how stored values read back. Unique
 * names and cédulas keep rows from earlier runs from matching.
 */
using ConsultasEnLinea.Models;
using ConsultasEnLinea.Services;
using LinqToDB;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using SecureHybridCryptoAPI.Data;

namespace ConsultasEnLinea.Tests;

/// <summary>
/// Against the servicioconsultas database that db/setup.sh prepares, with the AppDataConnection,
/// IMemoryCache and CatalogCacheService that the program registers. Names are unique to each run.
/// </summary>
public class DatabaseTests : IClassFixture<WebApplicationFactory<Program>>, IDisposable
{
    private readonly WebApplicationFactory<Program> _factory;
    /// <summary>
    /// The scope owns the scoped AppDataConnection and CatalogCacheService resolved below, and
    /// Dispose releases it after each test.
    /// </summary>
    private readonly IServiceScope _scope;
    private readonly AppDataConnection _db;
    private readonly CatalogCacheService _catalogs;

    public DatabaseTests(WebApplicationFactory<Program> factory)
    {
        _factory = factory;
        _scope = factory.Services.CreateScope();
        _db = _scope.ServiceProvider.GetRequiredService<AppDataConnection>();
        _catalogs = _scope.ServiceProvider.GetRequiredService<CatalogCacheService>();
    }

    public void Dispose() => _scope.Dispose();

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so each name differs from every stored
    /// row.
    /// </summary>
    private static string Unique(string prefix) => $"{prefix} {Guid.NewGuid():N}";

    /// <summary>
    /// The upper bound is exclusive, so the result always has ten digits, from 1000000000 to
    /// 9999999999.
    /// </summary>
    private static string UniqueCedula() => Random.Shared.NextInt64(1_000_000_000, 10_000_000_000).ToString();

    [Fact]
    public void GetOrCreateId_InsertsANewNameOnceAndReusesItsId()
    {
        var nombre = Unique("GENERO");

        var id = _catalogs.GetOrCreateGeneroId(nombre);
        var again = _catalogs.GetOrCreateGeneroId(nombre);

        Assert.True(id > 0);
        // The second call must not insert again; Single below also throws if two rows carry the
        // name.
        Assert.Equal(id, again);
        Assert.Equal(id, _db.Generos.Single(g => g.Nombre == nombre).Id);
    }

    [Fact]
    public void GetOrCreateId_FindsStoredRowsInsteadOfInsertingAgain()
    {
        var stored = Unique("PROFESION");
        var id = _catalogs.GetOrCreateProfesionId(stored);

        // A fresh service with an empty cache loads the table and finds the row.
        var fresh = new CatalogCacheService(new MemoryCache(new MemoryCacheOptions()), _db);
        Assert.Equal(id, fresh.GetOrCreateProfesionId(stored));

        // A row added by someone else after the table was cached is found on the cache miss.
        var added = Unique("PROFESION");
        var addedId = _db.InsertWithInt32Identity(new Profesion { Nombre = added });
        Assert.Equal(addedId, fresh.GetOrCreateProfesionId(added));

        // A count of one for each name shows that neither lookup through the fresh service
        // inserted a second row.
        Assert.Equal(1, _db.Profesiones.Count(p => p.Nombre == stored));
        Assert.Equal(1, _db.Profesiones.Count(p => p.Nombre == added));
    }

    [Fact]
    public async Task GetOrCreateId_ConcurrentMissesForANewNameShareOneRow()
    {
        // Asking for a different new name first loads the nacionalidad catalog into the shared
        // cache, so the eight requests below all miss on a name the cache lacks.
        _catalogs.GetOrCreateNacionalidadId(Unique("NACIONALIDAD"));
        var nombre = Unique("NACIONALIDAD");
        // The barrier lets the tasks through only after all eight have signalled, so the misses
        // overlap. Its count must equal the number of tasks or SignalAndWait blocks forever.
        // LongRunning gives each task its own thread, so the blocked waits don't hold pool threads
        // the others need.
        using var start = new Barrier(8);

        // One request scope each, as the program gives them, with the shared cache already loaded.
        var requests = Enumerable.Range(0, 8).Select(_ => Task.Factory.StartNew(() =>
        {
            using var scope = _factory.Services.CreateScope();
            var catalogs = scope.ServiceProvider.GetRequiredService<CatalogCacheService>();
            start.SignalAndWait();
            return catalogs.GetOrCreateNacionalidadId(nombre);
        }, TaskCreationOptions.LongRunning)).ToArray();

        var ids = await Task.WhenAll(requests);

        // One distinct id across the eight results, together with Single on the table, shows the
        // racing requests created one row.
        Assert.Single(ids.Distinct());
        Assert.Equal(ids[0], _db.Nacionalidades.Single(n => n.Nombre == nombre).Id);
    }

    [Fact]
    public void GetOrCreateId_EachCatalogUsesItsOwnTable()
    {
        // Each getter is paired with a lookup by id in the table it should write. If a getter used
        // another table, the lookup would give null or a different name.
        var catalogos = new (Func<string, int> GetOrCreate, Func<int, string?> Stored)[]
        {
            (_catalogs.GetOrCreateGeneroId, id => _db.Generos.SingleOrDefault(x => x.Id == id)?.Nombre),
            (_catalogs.GetOrCreateEstadoCivilId, id => _db.EstadosCiviles.SingleOrDefault(x => x.Id == id)?.Nombre),
            (_catalogs.GetOrCreateNacionalidadId, id => _db.Nacionalidades.SingleOrDefault(x => x.Id == id)?.Nombre),
            (_catalogs.GetOrCreateInstruccionId, id => _db.Instrucciones.SingleOrDefault(x => x.Id == id)?.Nombre),
            (_catalogs.GetOrCreateProfesionId, id => _db.Profesiones.SingleOrDefault(x => x.Id == id)?.Nombre),
            (_catalogs.GetOrCreateCondicionId, id => _db.Condiciones.SingleOrDefault(x => x.Id == id)?.Nombre),
        };

        foreach (var (getOrCreate, stored) in catalogos)
        {
            var nombre = Unique("CATALOGO");
            Assert.Equal(nombre, stored(getOrCreate(nombre)));
        }
    }

    [Fact]
    public void Personas_StoresDatesAndEmptyNullableFields()
    {
        var cedula = UniqueCedula();
        // The domicile holds Ñ to check that non-ASCII text round-trips. The times carry seconds
        // so any truncation would show. FechaCedulacion, Conyuge and IdEstadoCivil are left unset
        // and must read back as null.
        _db.Insert(new ConsultaPersona
        {
            Cedula = cedula,
            Nombre = "PEREZ LOPEZ JUAN CARLOS",
            FechaNacimiento = new DateTime(1985, 5, 20),
            LugarDomicilio = "PICHINCHA/QUITO/IÑAQUITO",
            LugarNacimiento = "PICHINCHA/QUITO/SAN BLAS",
            FechaConsulta = new DateTime(2026, 12, 13, 10, 30, 15),
            FechaExpira = new DateTime(2027, 1, 12, 10, 30, 15),
            TotalConsultas = 1
        });

        var leida = _db.Personas.Single(p => p.Cedula == cedula);

        Assert.Equal("PICHINCHA/QUITO/IÑAQUITO", leida.LugarDomicilio);
        Assert.Equal(new DateTime(1985, 5, 20), leida.FechaNacimiento);
        Assert.Equal(new DateTime(2026, 12, 13, 10, 30, 15), leida.FechaConsulta);
        Assert.Equal(new DateTime(2027, 1, 12, 10, 30, 15), leida.FechaExpira);
        Assert.Null(leida.FechaCedulacion);
        Assert.Null(leida.Conyuge);
        Assert.Null(leida.IdEstadoCivil);
    }

    [Fact]
    public void HistorialConyugues_FechaComesFromTheDatabase()
    {
        var cedula = UniqueCedula();
        // Fecha is sent as 1990-01-01, yet the assertion below expects a value within the last
        // day, so the stored date must be set by the database.
        _db.Insert(new HistorialConyuge
        {
            Cedula = cedula,
            ConyugeAnterior = "ANDRADE MORA MARIA JOSE",
            ConyugeNuevo = "VERA SALAS ANA",
            Fecha = new DateTime(1990, 1, 1)
        });

        var fila = _db.HistorialConyugues.Single(h => h.Cedula == cedula);

        Assert.True(fila.Id > 0);
        // The message prints the stored value in round-trip "o" format when the check fails.
        Assert.True(fila.Fecha > DateTime.Now.AddDays(-1), $"fecha {fila.Fecha:o}");
    }
}
