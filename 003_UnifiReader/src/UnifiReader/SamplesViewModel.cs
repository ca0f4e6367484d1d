/*
 * Holds the samples offered for import, an import-all flag that starts true, and the subset the
 * user picked. Replacing AllSamples empties the selection, so picks from an earlier list are
 * dropped.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Nonlinear.Atlanta.Extensions;
using ReactiveUI;

namespace UnifiReader
{
	public class SamplesViewModel : ReactiveObject, ISamplesViewModel
	{
		private IList<ISampleViewModel> allSamples = new List<ISampleViewModel>();
		private bool shouldImportAllSamples;
		private readonly ObservableCollection<ISampleViewModel> selectedSamples = new ObservableCollection<ISampleViewModel>();

		public SamplesViewModel()
		{
			shouldImportAllSamples = true;
			// WhenAny also emits the current value on subscribing, so the clear runs once at
			// construction. After that, it runs on each assignment of a different list.
			this.WhenAny(me => me.AllSamples, x => x.Value)
				.SubscribeChecked(_ => SelectedSamples.Clear());
		}

		public IList<ISampleViewModel> AllSamples
		{
			get { return allSamples; }
			set { this.RaiseAndSetIfChanged(ref allSamples, value); }
		}

		public bool ShouldImportAllSamples
		{
			get { return shouldImportAllSamples; }
			set { this.RaiseAndSetIfChanged(ref shouldImportAllSamples, value); }
		}

		public ObservableCollection<ISampleViewModel> SelectedSamples
		{
			get { return selectedSamples; }
		}
	}
}
