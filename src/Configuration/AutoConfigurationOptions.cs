/*
 * Holds the settings for an auto-configuration run: a progress sink and two force flags.
 */
namespace FendaVia.Em2s.Configuration
{
    public sealed class AutoConfigurationOptions
    {
        private IProgress progress;

		public AutoConfigurationOptions()
            : base()
		{
			// Starts at Progress.None, and the setter refuses null, so Progress is never null.
			this.progress = FendaVia.Em2s.Progress.None;
		}

		public IProgress Progress
		{
			get { return this.progress; }
			set
			{
				ValidationHelper.IsNotNull(value, "value");
				
				this.progress = value;
			}
		}
		
		public bool Force { get; set; }

		public bool ForceSaveAllEntities { get; set; }
    }
}
