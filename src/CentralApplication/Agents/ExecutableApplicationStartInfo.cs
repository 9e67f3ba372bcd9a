/*
 * Carries the instance id, the site application and the progress sink needed to start an
 * executable application. The constructor checks all three, and the values are read-only
 * afterwards.
 */
using System;

namespace FendaVia.Em2s.CentralApplication.Agents
{
	public class ExecutableApplicationStartInfo
	{
		private readonly Guid instanceId;
		private readonly SiteApplication site;
		private readonly IProgress progress;

		public ExecutableApplicationStartInfo(Guid instanceId, SiteApplication site, IProgress progress)
		{
            // Each argument is checked before any field is assigned.
            ValidationHelper.IsValidId(instanceId, nameof(instanceId));
			ValidationHelper.IsNotNull(site, nameof(site));
			ValidationHelper.IsNotNull(progress, nameof(progress));
			this.instanceId = instanceId;
			this.site = site;
			this.progress = progress;
		}

		public Guid InstanceId
		{
			get { return instanceId; }
		}

		public SiteApplication Site
		{
			get { return site; }
		}

		public IProgress Progress
		{
			get { return progress; }
		}
	}
}
