/*
 * Maps configuracion_consulta: an identity id and a whole number of expiration days.
 */
using LinqToDB.Mapping;

[Table(Name = "configuracion_consulta")]
public class ConfiguracionConsulta
{
    [PrimaryKey, Identity]
    [Column(Name = "id")]
    public int Id { get; set; }

    [Column(Name = "dias_expiracion")]
    public int DiasExpiracion { get; set; }
}
