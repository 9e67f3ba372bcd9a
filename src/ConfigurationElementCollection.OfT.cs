using System.Collections.Generic;
using System.Configuration;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A configuration element collection whose elements are of one type.
    /// </summary>
    /// <typeparam name="T">The type of the elements.</typeparam>
    public abstract class ConfigurationElementCollection<T> : ConfigurationElementCollection, IEnumerable<T>
        where T : ConfigurationElement
    {
        /// <inheritdoc />
        public new IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < this.Count; i++)
            {
                yield return (T)this.BaseGet(i);
            }
        }
    }
}
