/// <summary>
/// Carries a person's data with every field as a string, dates included, so any date formatting
/// happens wherever it is filled. Unlike ConsultaPersona, it has no id columns, no mapping
/// attributes and no contact, licence or blood-type fields, and only FechaDefuncion is declared
/// nullable.
/// </summary>
public class PersonaResponse
{
    public string Cedula { get; set; }
    public string Nombre { get; set; }
    public string Genero { get; set; }
    public string FechaNacimiento { get; set; }
    public string EstadoCivil { get; set; }
    public string Conyuge { get; set; }
    public string Nacionalidad { get; set; }
    public string FechaCedulacion { get; set; }
    public string LugarDomicilio { get; set; }
    public string CalleDomicilio { get; set; }
    public string NumeracionDomicilio { get; set; }
    public string NombreMadre { get; set; }
    public string NombrePadre { get; set; }
    public string LugarNacimiento { get; set; }
    public string Instruccion { get; set; }
    public string Profesion { get; set; }
    public string Condicion { get; set; }

    // ===== Defunción =====
 
    public string? FechaDefuncion { get; set; }
}
