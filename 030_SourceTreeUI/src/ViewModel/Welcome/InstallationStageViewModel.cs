/*
 * Provides a fixed wizard stage, exported through MEF as an IStage. It ranks first with order
 * index 0 and reports itself completed and not in progress from the start. Its activation, finish
 * and skip calls do no work.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using slf4net;

namespace SourceTree.UI.ViewModel.Welcome
{
	[Export(typeof(IStage))]
	public class InstallationStageViewModel : IStage
	{
		private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(InstallationStageViewModel));

		public Task Activated()
		{
			return Task.CompletedTask;
		}

		public bool ValidateInteractively()
		{
			return true;
		}

		public void Finish()
		{
		}

		public void Skip()
		{
		}

		public int OrderIndex => 0;

		public string Title => Localisation.Labels.OnboardingStageInstallationTitle;

		public bool Completed => true;

		public bool InProgress => false;

		public bool SkipAllowed => false;

		public event EventHandler ExitEvent;

		public event EventHandler NextEvent;

		public event EventHandler PreviousEvent;

		public bool NextButtonEnabled => false;
	}
}
