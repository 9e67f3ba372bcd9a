namespace FendaVia.Em2s
{
    /// <summary>
    /// Keeps the last progress reported.
    /// </summary>
    public class Progress : IProgress
    {
        /// <summary>
        /// Gets a progress that ignores what is reported.
        /// </summary>
        public static IProgress None { get; } = new NoProgress();

        /// <summary>
        /// Gets the last value reported, from 0 to 1.
        /// </summary>
        public decimal Value { get; private set; }

        /// <summary>
        /// Gets the name of the last step reported.
        /// </summary>
        public string Operation { get; private set; }

        /// <inheritdoc />
        public virtual void Report(decimal? value, string operation)
        {
            if (value.HasValue)
            {
                this.Value = value.Value;
            }

            if (operation != null)
            {
                this.Operation = operation;
            }
        }

        /// <summary>
        /// A progress that ignores what is reported.
        /// </summary>
        private sealed class NoProgress : IProgress
        {
            public void Report(decimal? value, string operation)
            {
            }
        }
    }
}
