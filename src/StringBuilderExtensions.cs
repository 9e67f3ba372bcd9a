using System;
using System.Globalization;
using System.Text;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Extension methods on <see cref="StringBuilder"/>.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends a composite format string, formatted in the current culture, followed by a line
        /// terminator.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="format">The composite format string, e.g. <c>"[{0}] {1}"</c>.</param>
        /// <param name="args">The values to format.</param>
        /// <returns>The builder.</returns>
        public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
        {
            ValidationHelper.IsNotNull(builder, nameof(builder));
            ValidationHelper.IsNotNull(format, nameof(format));

            return builder.AppendFormat(CultureInfo.CurrentCulture, format, args).AppendLine();
        }
    }
}
