/*
 * Maps one historial_consultas row per logged query, holding the cedula, API key id, client IP,
 * time, query type, success flag, an optional duration and a message; the id is
 * database-generated.
 */
using LinqToDB.Mapping;

[Table(Name = "historial_consultas")]
public class HistorialConsulta
{
    [PrimaryKey, Identity]
    [Column(Name = "id")]
    public int Id { get; set; }

    [Column(Name = "cedula")]
    public string Cedula { get; set; }

    [Column(Name = "id_apikey")]
    public int IdApiKey { get; set; }

    [Column(Name = "ip_cliente")]
    public string IpCliente { get; set; }

    [Column(Name = "fecha")]
    public DateTime Fecha { get; set; }

    [Column(Name = "tipo_consulta_id")]
    public short TipoConsultaId { get; set; }

    [Column(Name = "exito")]
    public bool Exito { get; set; }

    /// <summary>
    /// Nullable, so a row can be stored without a measured duration.
    /// </summary>
    [Column(Name = "duracion_ms")]
    public int? DuracionMs { get; set; }

    [Column(Name = "mensaje")]
    public string Mensaje { get; set; }
}
