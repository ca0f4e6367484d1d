/*
 * Backs the run-selection page of an import wizard. It shows all samples through a collection
 * view, grouped by result set when there is more than one, and derives warnings and the
 * import-enabled flag from the current selection. Each change to the selected-samples collection
 * feeds one shared stream. That stream recomputes the name-clash message, the cannot-be-identified
 * message, the per-sample clash flags and whether anything is selected. CanMoveToNextPage combines
 * the clash message with the selection state, so import is allowed only when at least one run is
 * selected and no two selected runs share a name-and-replicate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Nonlinear.Atlanta;
using Nonlinear.Atlanta.Extensions;
using Nonlinear.Atlanta.MVVM;
using Nonlinear.Controls.Wizard;
using Nonlinear.RawDataReader.Interfaces;
using Talrelor.Uep;
using ReactiveUI;
using UnifiRawDataReader;

namespace UnifiReader
{
    public class SelectSamplesPageViewModel : ReactiveObject, IWizardPageViewModel
    {
        private readonly ISamplesViewModel samples;
        private readonly ILaunchUnifiFaqs faqLauncher;

        private readonly IRecordPluginUsageData usageRecorder;

        private ICollectionView samplesCollectionView;
        private readonly ObservableAsPropertyHelper<IEnumerable<Inline>> sampleNameClashMessage;
        private readonly ObservableAsPropertyHelper<IEnumerable<Inline>> samplesCannotBeIdentifiedMessage;
        private readonly ObservableAsPropertyHelper<bool> canImportSamples;
        private readonly ObservableAsPropertyHelper<bool> hasSamplesMissingLockMassCorrectionData;

        /// <summary>
        /// Fields are assigned first because the streams below read Samples, and the commands built
        /// later call into faqLauncher. Each ToProperty helper then mirrors its stream into the
        /// named property so bindings see updates.
        /// </summary>
        public SelectSamplesPageViewModel(
            ISamplesViewModel samples,
            ILaunchUnifiFaqs faqLauncher,
            IRecordPluginUsageData usageRecorder)
        {
            this.samples = samples;
            this.faqLauncher = faqLauncher;
            this.usageRecorder = usageRecorder;

            // If the samples are from more than one result set, group them together.
            this.WhenAny(me => me.Samples.AllSamples, x => x.Value)
                .SubscribeChecked(
                    allSamples =>
                    {
                        var view = CollectionViewSource.GetDefaultView(allSamples);
                        // Grouping is added only for more than one distinct result set. For
                        // example, result sets R1, R1, R2 give 2 distinct values, so rows are
                        // grouped by ResultSet, while R1, R1 give 1 and the list stays flat.
                        if (allSamples.Select(x => x.ResultSet).Distinct().Count() > 1)
                        {
                            view.GroupDescriptions.Add(new PropertyGroupDescription("ResultSet"));
                        }
                        view.Refresh(); // This will apply any sorting that has been done.
                        SamplesCollectionView = view;
                    });

            // Show a warning if any samples are missing lock mass correction data.
            hasSamplesMissingLockMassCorrectionData = samples
                .WhenAny(x => x.AllSamples, x => x.Value)
                .Select(x => x.Any(y => !y.HasLockMassCorrectionData))
                .ToProperty(this, me => me.HasSamplesMissingLockMassCorrectionData);

            // This one collection-changed stream feeds four consumers below, so every change to
            // the selection recomputes both messages, the clash flags and the has-selection state.
            var selectedSamplesChanged =
                Samples.SelectedSamples.ObserveCollectionChanged();

            sampleNameClashMessage = selectedSamplesChanged
                .Select(_ => FormatSampleNameClashMessage(Samples.SelectedSamples))
                .ToProperty(this, me => me.FormattedClashMessage);

            samplesCannotBeIdentifiedMessage = selectedSamplesChanged
                .Select(_ => FormatSamplesCannotBeIdentifiedMessage(Samples.SelectedSamples, ShowCannotBeIdentifiedFaqCommand))
                .ToProperty(this, me => me.FormattedCannotBeIdentifiedMessage);

            selectedSamplesChanged
                .SubscribeChecked(_ => MarkSelectedDuplicates(Samples));

            var hasAnySelection = selectedSamplesChanged
                .Select(_ => Samples.SelectedSamples.Any());

            // A non-empty clash message counts as a clash. CombineLatest emits only once both the
            // message and the selection stream have produced a value, and then on each change of
            // either. For example, two selected runs with different names give true, while no
            // selection, or two runs sharing a name-and-replicate, gives false.
            canImportSamples = this.WhenAny(me => me.FormattedClashMessage, x => x.Value)
                .Select(message => !message.IsNullOrEmpty())
                .CombineLatest(hasAnySelection, (hasClash, hasSelection) => hasSelection && !hasClash)
                .ToProperty(this, me => me.CanMoveToNextPage);
        }

        public ICollectionView SamplesCollectionView
        {
            get { return samplesCollectionView; }
            set { this.RaiseAndSetIfChanged(ref samplesCollectionView, value); }
        }

        public ISamplesViewModel Samples
        {
            get { return samples; }
        }

        public bool HasSamplesMissingLockMassCorrectionData
        {
            get { return hasSamplesMissingLockMassCorrectionData.Value; }
        }

        public IEnumerable<Inline> FormattedClashMessage
        {
            get { return sampleNameClashMessage.Value; }
        }

        /// <summary>
        /// Unlike the other messages, this one is rebuilt on every read and does not depend on the
        /// selection. Its hyperlink command opens the lock-mass FAQ.
        /// </summary>
        public IEnumerable<Inline> FormattedSelectedRunsHaveMissingLockMassCorrectionWarning
        {
            get
            {
                ICommand learnMoreCommand = new RelayCommand(
                    _ => faqLauncher.LearnMoreAboutMissingLockMassCorrectionDataUnifi());

                return new List<Inline>()
                {
                    new Run("Some runs cannot be selected because they are missing lock mass correction data. "),
                    new Hyperlink(new Run("Learn more about this")) { Command = learnMoreCommand },
                    new Run(".")
                };
            }
        }

        static IEnumerable<Inline> FormatSampleNameClashMessage(ICollection<ISampleViewModel> selectedSamples)
        {
            // A clash exists when there are fewer distinct NameAndReplicate values than selected
            // samples. Names A, A, B give 2 distinct against 3 selected, so the message is
            // returned; an empty selection gives 0 against 0 and an empty result.
            if (selectedSamples.Select(x => x.NameAndReplicate).Distinct().Count() != selectedSamples.Count)
            {
                return new List<Inline>
                {
                    new Run("Some of the selected runs have identical names. Please select only one run with each name. ")
                };
            }
            else
            {
                return Enumerable.Empty<Inline>();
            }
        }

        public ICommand ShowCannotBeIdentifiedFaqCommand
        {
            // Each read creates a new command. The constructor passes it into the
            // cannot-be-identified message so the hyperlink opens the unprocessed-MSᴱ FAQ.
            get { return new RelayCommand(_ => faqLauncher.ExplainHowToFixUnprocessedMseData()); }
        }

        public IEnumerable<Inline> FormattedCannotBeIdentifiedMessage
        {
            get { return samplesCannotBeIdentifiedMessage.Value; }
        }

        static IEnumerable<Inline> FormatSamplesCannotBeIdentifiedMessage(
            ICollection<ISampleViewModel> selectedSamples,
            ICommand faqCommand)
        {
            // Only MSe runs that cannot be identified trigger the warning; a run with another
            // fragmentation method and CanBeIdentified false is ignored.
            var cannotBeIdentified = selectedSamples.Any(x => !x.CanBeIdentified && x.FragmentationMethod == FragmentationMethod.MSe);
            if (cannotBeIdentified)
            {
                return new List<Inline>
                {
                    new Run(
                        "One or more of the selected runs cannot be identified due to its MSᴱ data " +
                        "being unprocessed. "),
                    new LineBreak(),
                    new Hyperlink(new Run("What should I do about this?")) { Command = faqCommand }
                };
            }
            else
            {
                return Enumerable.Empty<Inline>();
            }
        }

        /// <summary>
        /// Resetting every sample first clears flags left on runs that have since been deselected
        /// or have lost their duplicate. Each selected sample in a name group of two or more is
        /// then flagged, so a selection of A, A, B flags both A runs but not B.
        /// </summary>
        static void MarkSelectedDuplicates(ISamplesViewModel samples)
        {
            // Mark all samples as unclashing.
            samples.AllSamples.ForEach(s => s.IsSelectedAndClashing = false);

            // Mark selected samples with duplicate names as selected and clashing.
            samples.SelectedSamples
                .GroupBy(s => s.NameAndReplicate)
                .Where(s => s.Count() > 1)
                .SelectMany(s => s)
                .ForEach(sample => sample.IsSelectedAndClashing = true);
        }

        public void Dispose()
        {
            
        }

        public IWizardPageViewModel NextPage
        {
            get
            {
                // A null next page together with IsLastPage returning true makes this the final
                // wizard page.
                return null;
            }
        }

        public bool CanMoveToNextPage
        {
            get { return canImportSamples.Value; }
        }

        public bool IsLastPage
        {
            get { return true; }
        }

        public bool ShouldShowPage
        {
            get { return true; }
        }

        /// <summary>
        /// Passes the given source on to the usage recorder; it does not change the selection
        /// itself.
        /// </summary>
        public void RecordSelectAll(string actionSource)
        {
            usageRecorder.RecordSelectAllRuns(actionSource);
        }
    }
}
