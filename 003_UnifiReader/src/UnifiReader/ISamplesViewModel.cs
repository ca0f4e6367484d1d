/*
 * Holds every sample, a flag to import all of them, and an observable collection of the selected
 * ones that a view can bind to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnifiReader
{
    public interface ISamplesViewModel
    {
        IList<ISampleViewModel> AllSamples { get; set; }

        bool ShouldImportAllSamples { get; set; }

        ObservableCollection<ISampleViewModel> SelectedSamples { get; }
    }
}
