/*
 * Three short constants, 1 to 3, named Cache, Remota and Error.
 */
namespace ConsultasEnLinea.Helpers
{
    public static class TipoConsultaIds
    {
        public const short Cache  = 1;
        public const short Remota = 2;
        public const short Error  = 3;
    }
}
