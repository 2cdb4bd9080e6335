/*
 * Maps apikeys_empresas rows, pairing a company name with an API key string and an active flag.
 */
using LinqToDB.Mapping;

[Table(Name = "apikeys_empresas")]
public class ApiKeyEmpresa
{
    [PrimaryKey, Identity]
    [Column(Name = "id")]
    public int Id { get; set; }

    [Column(Name = "empresa")]
    public string Empresa { get; set; }

    [Column(Name = "apikey")]
    public string ApiKey { get; set; }

    [Column(Name = "activa")]
    public bool Activa { get; set; }
}
