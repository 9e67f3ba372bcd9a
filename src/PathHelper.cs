using System;
using System.Globalization;
using System.IO;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Builds file paths.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// Inserts a time stamp before the extension of a file name, so that files written at
        /// different times do not overwrite each other; for example <c>Dump.dgml</c> at
        /// 2024-03-01 14:05:09.123 gives <c>Dump_20240301_140509123.dgml</c>.
        /// </summary>
        /// <param name="fileName">The file name, with or without a directory and an extension.</param>
        /// <param name="time">The time written in the name.</param>
        /// <returns>The time-stamped file name.</returns>
        public static string GetTimestampFileName(string fileName, DateTime time)
        {
            ValidationHelper.IsNotNull(fileName, nameof(fileName));

            var extension = Path.GetExtension(fileName);
            var stamp = time.ToString("yyyyMMdd_HHmmssfff", CultureInfo.InvariantCulture);

            return fileName.Substring(0, fileName.Length - extension.Length) + "_" + stamp + extension;
        }
    }
}
