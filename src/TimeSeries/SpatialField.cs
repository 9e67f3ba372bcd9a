using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Scalar field on a grid.</summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public class SpatialField : SpatialField<double?>
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SpatialField"/> class having a single row.
        /// </summary>
        /// <param name="xLength">Number of columns.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="xLength"/> is negative or equal to zero.
        /// </exception>
        public SpatialField(int xLength)
            : base(xLength)
        {
            // The base constructor has already run the same check, so this check can only pass.
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < xLength);
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SpatialField"/> class having a single plane.
        /// </summary>
        /// <param name="xLength">Number of columns.</param>
        /// <param name="yLength">Number of rows.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="xLength"/> or <paramref name="yLength"/> is
        /// negative or equal to zero.
        /// </exception>
        public SpatialField(int xLength, int yLength)
            : base(xLength, yLength)
        {
            // This repeats the base class checks, which have already thrown for non-positive
            // lengths.
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < xLength);
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < yLength);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialField"/> class.
        /// </summary>
        /// <param name="xLength">Number of columns.</param>
        /// <param name="yLength">Number of rows.</param>
        /// <param name="zLength">Number of layers.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="xLength"/> or <paramref name="yLength"/> or
        /// <paramref name="zLength"/> is negative or equal to zero.
        /// </exception>
        public SpatialField(int xLength, int yLength, int zLength)
            : base(xLength, yLength, zLength)
        {
            // Already enforced by the base constructor; these checks add no new rule.
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < xLength);
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < yLength);
            ContractReboot.Requires<ArgumentOutOfRangeException>(0 < zLength);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialField"/> class
        /// by reading values from the specified stream.
        /// </summary>
        /// <param name="stream">
        /// Stream from which the field values are read.
        /// </param>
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
            : base(stream)
        {
            // The base constructor has already read the stream by the time this runs, so a null
            // stream fails in the base constructor first.
            ValidationHelper.IsNotNull(stream, "stream");
            ValidationHelper.IsTrue<ArgumentException>(stream.CanRead, "CanRead");
        }
    }
}
