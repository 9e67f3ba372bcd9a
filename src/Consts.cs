/*
 * Holds two XML namespace strings for data contracts in this assembly; the second has the same
 * value as Em2sConstants.Em2sXmlNamespace.
 */
namespace FendaVia.Em2s
{
    internal static class Consts
    {
        public const string DataContractNamespace = "http://schemas.lordetro-env.com/aquadvanced/1.0.0";
        public const string Em2sDataContractNamespace = "http://schemas.fendavia.com/em2s/1.0.0";
    }
}
