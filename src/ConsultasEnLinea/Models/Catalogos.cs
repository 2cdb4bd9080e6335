/*
 * Five LinqToDB entities, one per lookup table: estados_civiles, generos, nacionalidades,
 * profesiones and instrucciones. Each maps an identity primary key id and a nombre column and
 * implements ICatalogo, so code constrained to ICatalogo can treat them alike. Id is
 * database-generated, so inserts leave it to the table.
 */
using LinqToDB.Mapping;

namespace ConsultasEnLinea.Models;

[Table(Name = "estados_civiles")]
public class EstadoCivil : ICatalogo
{
    [PrimaryKey, Identity, Column("id")]
    public int Id { get; set; }
    
    [Column("nombre")]
    public string Nombre { get; set; }
}

[Table(Name = "generos")]
public class Genero : ICatalogo
{
    [PrimaryKey, Identity, Column("id")]
    public int Id { get; set; }
    
    [Column("nombre")]
    public string Nombre { get; set; }
}

[Table(Name = "nacionalidades")]
public class Nacionalidad : ICatalogo
{
    [PrimaryKey, Identity, Column("id")]
    public int Id { get; set; }
    
    [Column("nombre")]
    public string Nombre { get; set; }
}

[Table(Name = "profesiones")]
public class Profesion : ICatalogo
{
    [PrimaryKey, Identity, Column("id")]
    public int Id { get; set; }
    
    [Column("nombre")]
    public string Nombre { get; set; }
}

[Table(Name = "instrucciones")]
public class Instruccion : ICatalogo
{
    [PrimaryKey, Identity, Column("id")]
    public int Id { get; set; }
    
    [Column("nombre")]
    public string Nombre { get; set; }
}
