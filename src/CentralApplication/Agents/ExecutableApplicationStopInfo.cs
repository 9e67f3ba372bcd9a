/*
 * Holds the progress sink used while stopping an executable application. It is checked on
 * construction and read-only afterwards.
 */
using System;

namespace FendaVia.Em2s.CentralApplication.Agents
{
	public class ExecutableApplicationStopInfo
	{
		private readonly IProgress progress;

		public ExecutableApplicationStopInfo(IProgress progress)
		{
			ValidationHelper.IsNotNull(progress, nameof(progress));
			this.progress = progress;
		}

		public IProgress Progress
		{
			get { return progress; }
		}
	}
}
