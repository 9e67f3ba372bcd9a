/*
 * Configuration element whose optional dgmlDumpFile attribute holds a path string, read and
 * written through the element's property bag.
 */
using System.Configuration;

namespace FendaVia.Em2s.Execution
{
    public sealed class EntityStoreElement : ConfigurationElement
    {
        public const string DgmlDumpFileAttributeName = "dgmlDumpFile";

        public EntityStoreElement()
        {
        }

        [ConfigurationProperty(DgmlDumpFileAttributeName)]
        public string DgmlDumpFile { get => (string)base[DgmlDumpFileAttributeName]; set => base[DgmlDumpFileAttributeName] = value; }
    }
}
