using System.Collections.Generic;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Stores <see cref="IArrayElementBinarySerializer{T}"/> objects for
    /// spatial field elements.
    /// </summary>
    internal static class SpatialFieldElementSerializers
    {
        /// <summary>
        /// Element serializers.
        /// </summary>
        private static readonly IDictionary<System.Type, object> elementSerializers =
            new Dictionary<System.Type, object>();

        /// <summary>
        /// Initializes static members of the
        /// <see cref="SpatialFieldElementSerializers"/> class.
        /// </summary>
        static SpatialFieldElementSerializers()
        {
            // Registered in the static constructor so the double and double? fields work without
            // any setup call; registering again for either type replaces these.
            Register(DoubleArrayElementBinarySerializer.Instance);
            // double? gets its own entry because the registry key is typeof(T) and
            // Nullable<double> is a different type from double.
            Register(DoubleArrayElementBinarySerializer.NullableInstance);
        }

        /// <summary>
        /// Registers an element serializer for automatic serialization and
        /// deserialization based on value type.
        /// </summary>
        /// <typeparam name="T">Type of the serialized values.</typeparam>
        /// <param name="serializer">
        /// Object used to read and write value of the specified type.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="serializer"/> is <see langword="null"/>.
        /// </exception>
        public static void Register<T>(IArrayElementBinarySerializer<T> serializer)
        {
            ValidationHelper.IsNotNull(serializer, "serializer");

            // Register and Get take the same lock because a plain Dictionary does not allow
            // concurrent reads and writes.
            lock (elementSerializers)
            {
                // Keyed by exact type, so a later Register for the same T replaces the earlier
                // serializer.
                elementSerializers[typeof(T)] = serializer;
            }
        }

        /// <summary>
        /// Gets an an element serializer for the specified value type.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <returns>
        /// Element serializer for the specified value type; null if no
        /// serializer could be retrieved.
        /// </returns>
        public static IArrayElementBinarySerializer<T> Get<T>()
        {
            // Held only for the lookup; the returned serializer is used outside the lock.
            lock (elementSerializers)
            {
                object element;
                if (elementSerializers.TryGetValue(typeof(T), out element))
                {
                    // The cast holds because Register stores entries only under typeof(T) for an
                    // IArrayElementBinarySerializer<T>.
                    return (IArrayElementBinarySerializer<T>)element;
                }
            }

            // Null means no registration for T; SpatialField turns this into
            // NotSupportedException.
            return null;
        }
    }
}
