namespace FendaVia.Em2s.Configuration
{
  /// <summary>
  /// Auto-configure a version of a configuration by adding an updating entities.
  /// </summary>
  public interface IConfigurationVersionAutoConfigurator
  {
    /// <summary>
    /// Changes entities through the context's add, update and delete methods.
    /// </summary>
    void Configure(IAutoConfigurationVersionContext context);
  }
}
