using System;
using System.Collections.Generic;
using System.IO;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Writes arrays of any rank to a binary form and reads them back, and hashes their elements.
    /// </summary>
    /// <remarks>
    /// The binary form is the rank, the length of each dimension, then each element in row-major
    /// order (the last index varies fastest): a flag telling whether it differs from the
    /// serializer's zero, followed by the element written by the serializer when it does.
    /// Elements equal to the zero are never handed to the serializer, and read back as the zero.
    /// </remarks>
    public static class ArrayHelper
    {
        /// <summary>
        /// Writes an array to a stream, leaving the stream open.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="array">The array, of any rank, with zero lower bounds.</param>
        /// <param name="stream">The stream receiving the array.</param>
        /// <param name="serializer">The serializer of the elements.</param>
        public static void BinarySerialize<T>(Array array, Stream stream, IArrayElementBinarySerializer<T> serializer)
        {
            ValidationHelper.IsNotNull(array, nameof(array));
            ValidationHelper.IsNotNull(stream, nameof(stream));
            ValidationHelper.IsNotNull(serializer, nameof(serializer));

            var zero = serializer.Zero;
            var comparer = EqualityComparer<T>.Default;
            using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, leaveOpen: true))
            {
                writer.Write(array.Rank);
                for (int dimension = 0; dimension < array.Rank; dimension++)
                {
                    writer.Write(array.GetLength(dimension));
                }

                // A multidimensional array enumerates its elements in row-major order.
                foreach (T element in array)
                {
                    bool isSet = !comparer.Equals(element, zero);
                    writer.Write(isSet);
                    if (isSet)
                    {
                        serializer.Serialize(writer, element);
                    }
                }
            }
        }

        /// <summary>
        /// Reads an array written by <see cref="BinarySerialize{T}"/> from a stream, leaving the
        /// stream open.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="stream">The stream positioned on the array.</param>
        /// <param name="serializer">The serializer of the elements.</param>
        /// <returns>The array, of the rank and lengths read; for example a <c>T[,,]</c> for rank 3.</returns>
        public static Array BinaryDeserialize<T>(Stream stream, IArrayElementBinarySerializer<T> serializer)
        {
            ValidationHelper.IsNotNull(stream, nameof(stream));
            ValidationHelper.IsNotNull(serializer, nameof(serializer));

            using (var reader = new BinaryReader(stream, System.Text.Encoding.UTF8, leaveOpen: true))
            {
                var lengths = new int[reader.ReadInt32()];
                for (int dimension = 0; dimension < lengths.Length; dimension++)
                {
                    lengths[dimension] = reader.ReadInt32();
                }

                var array = Array.CreateInstance(typeof(T), lengths);
                var zero = serializer.Zero;
                var indices = new int[lengths.Length];
                for (long i = 0; i < array.LongLength; i++)
                {
                    array.SetValue(reader.ReadBoolean() ? serializer.Deserialize(reader) : zero, indices);
                    MoveToNextIndex(indices, array);
                }

                return array;
            }
        }

        /// <summary>
        /// Steps the indices of an array to its next element in row-major order: the last index
        /// varies fastest.
        /// </summary>
        /// <param name="indices">One index per dimension of the array.</param>
        /// <param name="array">The array, with zero lower bounds.</param>
        internal static void MoveToNextIndex(int[] indices, Array array)
        {
            for (int dimension = indices.Length - 1; dimension >= 0; dimension--)
            {
                if (++indices[dimension] < array.GetLength(dimension))
                {
                    return;
                }

                indices[dimension] = 0;
            }
        }

        /// <summary>
        /// Reads an array written by <see cref="BinarySerialize{T}"/> from bytes.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="bytes">The bytes of the array.</param>
        /// <param name="serializer">The serializer of the elements.</param>
        /// <returns>The array, of the rank and lengths read.</returns>
        public static Array BinaryDeserialize<T>(byte[] bytes, IArrayElementBinarySerializer<T> serializer)
        {
            ValidationHelper.IsNotNull(bytes, nameof(bytes));

            using (var stream = new MemoryStream(bytes, writable: false))
            {
                return BinaryDeserialize(stream, serializer);
            }
        }

        /// <summary>
        /// Computes a hash code from the lengths and the elements of an array, so that two arrays
        /// of equal shape and equal elements give the same hash code.
        /// </summary>
        /// <param name="array">The array, of any rank.</param>
        /// <returns>The hash code.</returns>
        public static int GetHashCode(Array array)
        {
            ValidationHelper.IsNotNull(array, nameof(array));

            var hash = new HashCode();
            for (int dimension = 0; dimension < array.Rank; dimension++)
            {
                hash.Add(array.GetLength(dimension));
            }

            foreach (object element in array)
            {
                hash.Add(element);
            }

            return hash.ToHashCode();
        }
    }
}
