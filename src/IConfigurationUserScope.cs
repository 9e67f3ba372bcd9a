namespace FendaVia.Em2s
{
    /// <summary>
    /// Service holding the current context (get, save, etc.) in order to provide to the repository the user versions which should be loaded.
    /// </summary>
    public interface IConfigurationUserScope
    {
        ConfigurationUserContext GetContext();

        /// <summary>
        /// Replaces the stored context; an unset context reads as Unknown, the zero value.
        /// </summary>
        void SetContext(ConfigurationUserContext newContext);
    }
}
