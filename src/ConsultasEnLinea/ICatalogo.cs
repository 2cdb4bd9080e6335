/*
 * Shared id and nombre shape for lookup tables, with LinqToDB identity-key mapping.
 */
using LinqToDB.Mapping;

namespace ConsultasEnLinea;

public interface ICatalogo
{
    [PrimaryKey, Identity, Column("id")]
    int Id { get; set; }
    
    [Column("nombre")]
    string Nombre { get; set; }
}
