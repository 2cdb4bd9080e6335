/*
 * LinqToDB row in historial_conyuges holding a cedula with its previous and new spouse values.
 * Fecha is skipped on insert and update, so the database supplies it.
 */
using LinqToDB.Mapping;

namespace ConsultasEnLinea.Models;

[Table(Name = "historial_conyuges")]
public class HistorialConyuge
{
    [PrimaryKey, Identity, Column("id")]
    public int Id { get; set; }
    
    [Column("cedula")]
    public string Cedula { get; set; }

    [Column("conyuge_anterior")]
    public string ConyugeAnterior { get; set; }

    [Column("conyuge_nuevo")]
    public string ConyugeNuevo { get; set; }

    [Column("fecha", SkipOnInsert = true, SkipOnUpdate = true)]
    public DateTime Fecha { get; set; }
    
}
