namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// An object that an <see cref="ObjectTracker"/> follows, with the change pending on it.
    /// </summary>
    internal sealed class ObjectTracked
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectTracked"/> class.
        /// </summary>
        /// <param name="object">The object.</param>
        /// <param name="state">The change pending on it.</param>
        public ObjectTracked(IObjectBase @object, ObjectTrackState state)
        {
            ValidationHelper.IsNotNull(@object, nameof(@object));

            this.Object = @object;
            this.State = state;
        }

        /// <summary>
        /// Gets the object.
        /// </summary>
        public IObjectBase Object { get; }

        /// <summary>
        /// Gets the change pending on the object: None, Add, Update or Delete.
        /// </summary>
        public ObjectTrackState State { get; internal set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return StringHelper.FormatCurrentCulture("{0} ({1})", this.Object.Id, this.State);
        }
    }
}
