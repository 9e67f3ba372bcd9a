using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Runtime.Serialization;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Scalar field on a grid.</summary>
    /// <typeparam name="T">Type of the field values.</typeparam>
    [Serializable]
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public class SpatialField<T>
    {
        /// <summary>Serialized grid values.</summary>
        [DataMember(Name = "Values")]
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        private byte[] valuesSerialized;

        /// <summary>Grid values.</summary>
        [NonSerialized]
        [IgnoreDataMember]
        private T[,,] values;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SpatialField{T}"/> class having a single row.
        /// </summary>
        /// <param name="xLength">Number of columns.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="xLength"/> is negative or equal to zero.
        /// </exception>
        public SpatialField(int xLength)
            : this(xLength, 1)
        {
            // The chained constructor has already run its own checks by the time this line
            // executes, so a bad xLength is rejected there first.
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < xLength);
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SpatialField{T}"/> class having a single plane.
        /// </summary>
        /// <param name="xLength">Number of columns.</param>
        /// <param name="yLength">Number of rows.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="xLength"/> or <paramref name="yLength"/> is
        /// negative or equal to zero.
        /// </exception>
        public SpatialField(int xLength, int yLength)
            : this(xLength, yLength, 1)
        {
            // These checks run only after the chained three-argument constructor has already
            // validated and allocated the grid.
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < xLength);
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < yLength);
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SpatialField{T}"/> class.
        /// </summary>
        /// <param name="xLength">Number of columns.</param>
        /// <param name="yLength">Number of rows.</param>
        /// <param name="zLength">Number of layers.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="xLength"/> or <paramref name="yLength"/> or
        /// <paramref name="zLength"/> is negative or equal to zero.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// A value serializer is not available for type <typeparamref name="T"/>.
        /// </exception>
        public SpatialField(int xLength, int yLength, int zLength)
        {
            // All three lengths must be at least 1, so the axis properties never report zero and
            // index 0 is always valid on each axis.
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < xLength);
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < yLength);
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < zLength);

            // The serializer is checked up front so a field that can never be serialized fails at
            // construction and not later in Serialize or during data contract serialization.
            if (SpatialFieldElementSerializers.Get<T>() == null)
            {
                throw new NotSupportedException(
                    StringHelper.FormatCurrentCulture(
                        TimeSeriesResources.NoElementSerializerRegisteredForSpatialField,
                        typeof(T).FullName));
            }

            // A 4 by 3 by 2 field holds 24 elements, each starting at default(T), which is null
            // for the double? field.
            this.values = new T[xLength, yLength, zLength];
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SpatialField{T}"/> class by reading values from
        /// the specified stream.
        /// </summary>
        /// <param name="stream">
        /// Stream from which the field values are read.
        /// </param>
        /// <exception cref="NotSupportedException">
        /// A value serializer is not available for type <typeparamref name="T"/>.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="stream"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="stream"/> does not support reading.</para>
        /// <para>- or -</para>
        /// <para>
        /// Reading from <paramref name="stream"/> would yield incorrect data.
        /// </para>
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// <para><paramref name="stream"/> is closed.</para>
        /// <para>- or -</para>
        /// <para>A method was called after <paramref name="stream"/> is closed.</para>
        /// </exception>
        public SpatialField(Stream stream)
        {
            // The stream is validated before the serializer lookup, so a null or unreadable stream
            // throws ArgumentException even when T has no serializer.
            ValidationHelper.IsNotNull(stream, "stream");
            ValidationHelper.IsTrue<ArgumentException>(stream.CanRead, "CanRead");

            // This check repeats the one done by ElementSerializer below, but it throws before any
            // bytes are consumed from the stream.
            if (SpatialFieldElementSerializers.Get<T>() == null)
            {
                throw new NotSupportedException(
                    StringHelper.FormatCurrentCulture(
                        TimeSeriesResources.NoElementSerializerRegisteredForSpatialField,
                        typeof(T).FullName));
            }

            // The lengths come from the stream, so the three-axis sizes here are whatever the
            // serialized data declares, not checked against the positive-length rule of the other
            // constructors.
            this.values = (T[,,])ArrayHelper.BinaryDeserialize(stream, ElementSerializer);
        }

        /// <summary>Gets the number of columns.</summary>
        public int XLength => this.values.GetLength(0);

        /// <summary>Gets the number of rows.</summary>
        public int YLength => this.values.GetLength(1);

        /// <summary>Gets the number of layers.</summary>
        public int ZLength => this.values.GetLength(2);

        /// <summary>Gets the element serializer.</summary>
        /// <exception cref="NotSupportedException">
        /// An element serializer has not been registered for the type of the
        /// elements.
        /// </exception>
        private static IArrayElementBinarySerializer<T> ElementSerializer
        {
            // Marked pure because it only reads the registry, even though a missing registration
            // makes it throw.
            [Pure]
            get
            {
                // The lookup happens on each access, so a serializer registered later for T
                // replaces the one used by later serialize and deserialize calls.
                var result = SpatialFieldElementSerializers.Get<T>();
                if (result == null)
                {
                    throw new NotSupportedException(
                        StringHelper.FormatCurrentCulture(
                            TimeSeriesResources.NoElementSerializerRegisteredForSpatialField,
                            typeof(T).FullName));
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the value of the element at the specified coordinates.
        /// </summary>
        /// <param name="x">Column index.</param>
        /// <param name="y">Row index.</param>
        /// <param name="z">Layer index.</param>
        /// <returns>
        /// Value of the element at the specified coordinates.
        /// </returns>
        /// <exception cref="IndexOutOfRangeException">
        /// <paramref name="x"/> is out of range.
        /// <para>- or -</para>
        /// <paramref name="y"/> is out of range.
        /// <para>- or -</para>
        /// <paramref name="z"/> is out of range.
        /// </exception>
        public T this[int x, int y, int z]
        {
            get
            {
                // Each axis is checked separately so an out-of-range index raises
                // IndexOutOfRangeException here, before the array access.
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= x && x < this.XLength);
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= y && y < this.YLength);
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= z && z < this.ZLength);

                return this.values[x, y, z];
            }

            set
            {
                // The same bounds as the getter, checked before writing so an invalid index never
                // reaches the array.
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= x && x < this.XLength);
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= y && y < this.YLength);
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= z && z < this.ZLength);

                this.values[x, y, z] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the element at the specified coordinates.
        /// </summary>
        /// <param name="x">Column index.</param>
        /// <param name="y">Row index.</param>
        /// <returns>
        /// Value of the element at the specified coordinates.
        /// </returns>
        /// <exception cref="IndexOutOfRangeException">
        /// <paramref name="x"/> is out of range.
        /// <para>- or -</para>
        /// <paramref name="y"/> is out of range.
        /// </exception>
        public T this[int x, int y]
        {
            get
            {
                // The two-index form always addresses layer 0, so on a field with several layers
                // it reads only the first layer.
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= x && x < this.XLength);
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= y && y < this.YLength);

                return this[x, y, 0];
            }

            set
            {
                // Writes go to layer 0 only; other layers keep their values.
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= x && x < this.XLength);
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= y && y < this.YLength);

                this[x, y, 0] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the element at the specified coordinate.
        /// </summary>
        /// <param name="x">Column index.</param>
        /// <returns>
        /// Value of the element at the specified coordinate.
        /// </returns>
        /// <exception cref="IndexOutOfRangeException">
        /// <paramref name="x"/> is out of range.
        /// </exception>
        public T this[int x]
        {
            get
            {
                // The one-index form addresses row 0 of layer 0, so field[2] is the same element
                // as field[2, 0, 0].
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= x && x < this.XLength);

                return this[x, 0];
            }

            set
            {
                // Writes go to row 0 of layer 0 only.
                ContractReboot.Requires<IndexOutOfRangeException>(0 <= x && x < this.XLength);

                this[x, 0] = value;
            }
        }

        /// <summary>
        /// <para>Registers an element serializer to be used when serializing
        /// and deserializing spatial fields of elements of type
        /// <typeparamref name="T"/>.</para>
        /// <para>Initially, a serializer is available for elements of type
        /// <see cref="Double"/> and of type <see cref="Nullable{T}"/> of
        /// <see cref="Double"/>.</para>
        /// </summary>
        /// <param name="serializer">
        /// Object that can serializer elements of type
        /// <typeparamref name="T"/> to and from binary streams.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="serializer"/> is <see langword="null"/>.
        /// </exception>
        /// <remarks>
        /// <para>
        /// If a serializer for type <typeparamref name="T"/> had been
        /// previously registered, it is replaced with the new serializer.
        /// </para>
        /// </remarks>
        public static void RegisterElementSerializer(
            IArrayElementBinarySerializer<T> serializer)
        {
            // Registration is global for T and replaces any earlier serializer, which affects
            // every SpatialField of T created or deserialized afterwards.
            ValidationHelper.IsNotNull(serializer, "serializer");

            SpatialFieldElementSerializers.Register(serializer);
        }

        /// <summary>
        /// Writes the field values to the specified stream.
        /// </summary>
        /// <param name="stream">
        /// Stream to which the field values are written.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="stream"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="stream"/> does not support writing.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// <para><paramref name="stream"/> is closed.</para>
        /// <para>- or -</para>
        /// <para>A method was called after <paramref name="stream"/> is closed.</para>
        /// </exception>
        public void Serialize(Stream stream)
        {
            // The checks run before ElementSerializer is read, so stream errors are reported ahead
            // of a missing serializer.
            ValidationHelper.IsNotNull(stream, "stream");
            ValidationHelper.IsTrue<ArgumentException>(stream.CanWrite, "CanWrite");

            // The format written here is the one read back by the stream constructor and by
            // OnDeserialized, so both must use the same serializer for T.
            ArrayHelper.BinarySerialize(this.values, stream, ElementSerializer);
        }

        /// <summary>
        /// Computes the hash code.
        /// </summary>
        /// <returns>Hash code.</returns>
        /// <remarks>
        /// <para>The hash code is equal for two objects whose field values are
        /// equal; otherwise, it can change from one version to the next when
        /// the hashing algorithms are modified to improve performance.</para>
        /// </remarks>
        [Pure]
        internal int ComputeHashCode()
        {
            // Based only on the element values, so two fields with equal values give equal hash
            // codes.
            return ArrayHelper.GetHashCode(this.values);
        }

        /// <summary>
        /// Called before serializing the object.
        /// </summary>
        /// <param name="context">Streaming context.</param>
        [OnSerializing]
        [SuppressMessage(
            "Microsoft.Usage",
            "CA1801:ReviewUnusedParameters",
            MessageId = "context")]
        private void OnSerializing(StreamingContext context)
        {
            // The grid is not serialized directly because values is marked non-serialized; it is
            // first flattened into the Values byte array that the data contract carries.
            using (var stream = new MemoryStream())
            {
                this.Serialize(stream);
                // The buffer exists only for the duration of serialization and is cleared again in
                // OnSerialized.
                this.valuesSerialized = stream.ToArray();
            }
        }

        /// <summary>
        /// Called after serializing the object.
        /// </summary>
        /// <param name="context">Streaming context.</param>
        [OnSerialized]
        [SuppressMessage(
            "Microsoft.Usage",
            "CA1801:ReviewUnusedParameters",
            MessageId = "context")]
        private void OnSerialized(StreamingContext context)
        {
            // Clearing the buffer frees the copy of the grid so that it is not kept in memory
            // alongside values.
            this.valuesSerialized = null;
        }

        /// <summary>
        /// Called after deserializing the object.
        /// </summary>
        /// <param name="context">Streaming context.</param>
        [OnDeserialized]
        [SuppressMessage(
            "Microsoft.Usage",
            "CA1801:ReviewUnusedParameters",
            MessageId = "context")]
        private void OnDeserialized(StreamingContext context)
        {
            // valuesSerialized is filled by the serializer from the Values member before this
            // callback runs, and values is rebuilt from it.
            this.values = (T[,,])ArrayHelper.BinaryDeserialize(
                this.valuesSerialized,
                ElementSerializer);
            // Once values is rebuilt the byte copy is dropped, so valuesSerialized is null outside
            // serialization.
            this.valuesSerialized = null;
        }
    }
}
