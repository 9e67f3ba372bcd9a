/*
 * Public constant holding the database schema name used by EM2S.
 */
namespace FendaVia.Em2s
{
    public static class DbSchema
    {
        public const string Em2sSchema = "em2s";
    }
}
