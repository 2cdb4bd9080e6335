/*
 * Maps a person row from consultas_personas, keyed by cedula, for both linq2db and
 * System.Text.Json. Catalog ids are stored as columns but hidden from JSON. Matching NotColumn
 * strings such as Genero and EstadoCivil carry the names for output and are never read from or
 * written to the table; SetDatos fills them in one call. Query bookkeeping dates and the query
 * count are stored in the table but also hidden from JSON.
 */
using LinqToDB.Mapping;
using System.Collections.Concurrent;
using System.Text.Json.Serialization;

[Table(Name = "consultas_personas")]
public class ConsultaPersona
{
    /// <summary>
    /// Not an identity, so every insert must supply the cedula; it is the only key linq2db uses to
    /// match rows on update.
    /// </summary>
    [PrimaryKey]
    [Column(Name = "cedula")]
    public string Cedula { get; set; }

    [Column(Name = "nombre")]
    public string Nombre { get; set; }

    [Column(Name = "id_genero")]
    [JsonIgnore]
    public int? IdGenero { get; set; }

    [Column(Name = "fecha_nacimiento")]
    public DateTime? FechaNacimiento { get; set; }

    /// <summary>
    /// Edad is a string kept outside the table, and SetDatos does not set it, so it stays null
    /// unless it is assigned elsewhere.
    /// </summary>
    [NotColumn]
    public string Edad { get; set; }

    [Column(Name = "id_estado_civil")]
    [JsonIgnore]
    public int? IdEstadoCivil { get; set; }

    [NotColumn]
    public string EstadoCivil { get; set; }

    [Column(Name = "conyuge")]
    public string? Conyuge { get; set; }

    [Column(Name = "id_nacionalidad")]
    [JsonIgnore]
    public int? IdNacionalidad { get; set; }

    [Column(Name = "fecha_cedulacion")]
    public DateTime? FechaCedulacion { get; set; }

    [Column(Name = "lugar_domicilio")]
    public string LugarDomicilio { get; set; }

    [Column(Name = "calle_domicilio")]
    public string? CalleDomicilio { get; set; }

    [Column(Name = "numeracion_domicilio")]
    public string? NumeracionDomicilio { get; set; }

    [Column(Name = "nombre_madre")]
    public string? NombreMadre { get; set; }

    [Column(Name = "nombre_padre")]
    public string? NombrePadre { get; set; }

    [Column(Name = "lugar_nacimiento")]
    public string LugarNacimiento { get; set; }

    [Column(Name = "id_instruccion")]
    [JsonIgnore]
    public int? IdInstruccion { get; set; }

    [Column(Name = "id_profesion")]
    [JsonIgnore]
    public int? IdProfesion { get; set; }

    [Column(Name = "id_condicion")]
    [JsonIgnore]
    public int? IdCondicion { get; set; }

    [Column(Name = "fecha_consulta")]
    [JsonIgnore]
    public DateTime FechaConsulta { get; set; }

    [Column(Name = "fecha_expira")]
    [JsonIgnore]
    public DateTime FechaExpira { get; set; }

    [Column(Name = "total_consultas")]
    [JsonIgnore]
    public int TotalConsultas { get; set; }

    [NotColumn]
    public string Genero { get; set; }

    [NotColumn]
    public string Nacionalidad { get; set; }

    [NotColumn]
    public string Instruccion { get; set; }

    [NotColumn]
    public string Profesion { get; set; }

    [NotColumn]
    public string Condicion { get; set; }

    /// <summary>
    /// Copies the six names onto the NotColumn properties and returns the same instance for
    /// chaining. Nacionalidad is the second argument and estadocivil the third, so positional
    /// callers must follow this order, not the property order.
    /// </summary>
    public ConsultaPersona SetDatos(
        string genero,
        string nacionalidad,
        string estadocivil,
        string profesion,
        string condicion,
        string instruccion)
    {
        this.Genero = genero;
        this.EstadoCivil = estadocivil;
        this.Nacionalidad = nacionalidad;
        this.Instruccion = instruccion;
        this.Profesion = profesion;
        this.Condicion = condicion;
        return this;
    }
    [Column(Name = "email")]
    public string? Email { get; set; }

    [Column(Name = "telefono")]
    public string? Telefono { get; set; }

    [Column(Name = "celular")]
    public string? Celular { get; set; }

    // ===== Licencia =====
    [Column(Name = "tipo_licencia")]
    public string? TipoLicencia { get; set; }

    /// <summary>
    /// The licence dates are strings, unlike the DateTime? columns, so no date conversion happens
    /// on read or write.
    /// </summary>
    [Column(Name = "licencia_fecha_desde")]
    public string? LicenciaFechaDesde { get; set; }

    [Column(Name = "licencia_fecha_hasta")]
    public string? LicenciaFechaHasta { get; set; }

    // ===== Salud =====
    [Column(Name = "tipo_sangre")]
    public string? TipoSangre { get; set; }
    // ===== Defunción =====
    [Column(Name = "fecha_defuncion")]
    public DateTime? FechaDefuncion { get; set; }

    [Column(Name = "lugar_defuncion")]
    public string? LugarDefuncion { get; set; }

    [Column(Name = "motivo_defuncion")]
    public string? MotivoDefuncion { get; set; }

}
