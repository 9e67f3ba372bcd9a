namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// Options of one <see cref="ObjectRepository.SaveChanges"/> call. Progress defaults to
    /// Progress.None and never accepts null.
    /// </summary>
    internal sealed class ObjectRepositorySaveChangesOptions
    {
        private IProgress progress;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectRepositorySaveChangesOptions"/> class.
        /// </summary>
        public ObjectRepositorySaveChangesOptions()
        {
            this.progress = FendaVia.Em2s.Progress.None;
        }

        /// <summary>
        /// Gets or sets the progress to which the writing of the objects is reported.
        /// </summary>
        public IProgress Progress
        {
            get
            {
                return this.progress;
            }

            set
            {
                ValidationHelper.IsNotNull(value, nameof(value));
                this.progress = value;
            }
        }
    }
}
