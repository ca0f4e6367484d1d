/*
 * Lets the user pick an export package by typing a path or browsing for a file, reads its samples
 * into the shared samples view model, and derives summary, warning and navigation properties from
 * that list. Typed paths pass through a throttled reactive pipeline, while browsed files are read
 * at once; both routes end in PreviewSamplesInUnifiExportPackage, which skips the read when the
 * FileInfo already names the path. The userIsTyping subject and the current sample list together
 * decide CanMoveToNextPage. Errors are held as WPF inlines, either a plain message or text with a
 * hyperlink that sends the exception to reportProblemCommand.
 */
namespace UnifiReader
{
    using System;
    using System.Windows.Input;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Windows.Documents;
    using Nonlinear.RawDataReader.Interfaces;
    using Nonlinear.Controls.Wizard;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.IO;
    using Talrelor.Uep;
    using Talrelor.Uep.MSDataAccess;
    using System.Globalization;
    using System.Security;
    using ReactiveUI;
    using Nonlinear.Atlanta.Extensions;
    using Nonlinear.Atlanta.MVVM;

    /// <summary>
    /// The view model for first page of the Unifi Reader wizard
    /// </summary>
    public class SelectExportPackagePageViewModel : ReactiveObject, IWizardPageViewModel
    {
        private readonly IReadSamples sampleReader;
        private readonly ILaunchUnifiFaqs faqLauncher;
        private readonly IRecordPluginUsageData usageRecorder;
        private readonly IBrowseForUnifiExportPackages fileBrowser;
        private readonly IProvideBusyCursor busyCursor;
        private readonly IWizardPageViewModel selectSamplesPage;
        /// <summary>
        /// Holds the path exactly as typed or as returned by the file dialog; each change feeds the
        /// throttled read pipeline built in the constructor.
        /// </summary>
        private string unifiExportPackagePath = string.Empty;
        /// <summary>
        /// An empty sequence means no error; any non-empty value makes the subscription in the
        /// constructor replace the sample list with an empty one.
        /// </summary>
        private IEnumerable<Inline> unifiExportPackagePathError = Enumerable.Empty<Inline>();
        /// <summary>
        /// Describes the last path for which a FileInfo could be built, even when the file was
        /// missing or its read failed; the preview compares against it to avoid reading the same
        /// file twice.
        /// </summary>
        private FileInfo unifiExportPackageFileInfo;
        private readonly IEnumerable<Inline> noLockMassCorrectionDataError;
        private readonly IEnumerable<Inline> partialLockMassCorrectionDataWarning;
        private readonly ReactiveCommand<object, object> browseForUnifiExportPackageCommand;
        private readonly ReactiveCommand<object, object> reportProblemCommand;
        /// <summary>
        /// Used only when recording a successful read with the usage recorder.
        /// </summary>
        private readonly Func<IResult, bool> hasPeptide3DResults;
        private readonly IAssessIdentificationReadiness idReadinessAssessor;
        private readonly ObservableAsPropertyHelper<int> sampleCount;
        private readonly ObservableAsPropertyHelper<int> resultSetCount;
        private readonly ObservableAsPropertyHelper<bool> hasDuplicates;
        private readonly ObservableAsPropertyHelper<bool> hasPartialLockMassCorrectionData;
        private readonly ObservableAsPropertyHelper<bool> hasNoLockMassCorrectionData;
        private readonly ObservableAsPropertyHelper<bool> showPackageDetails;
        private readonly ObservableAsPropertyHelper<bool> canMoveToNextPage;
        private readonly ObservableAsPropertyHelper<IWizardPageViewModel> nextPage;
        private readonly ObservableAsPropertyHelper<bool> isLastPage;
        private readonly ISamplesViewModel samples;

        /// <summary>
        /// Creates a new instance of the <see cref="SelectExportPackagePageViewModel"/> class.
        /// </summary>
        public SelectExportPackagePageViewModel(
            ISamplesViewModel samples,
            IReadSamples sampleReader,
            IRecordPluginUsageData usageRecorder,
            IReportPluginExceptions exceptionReporter,
            IBrowseForUnifiExportPackages fileBrowser,
            IProvideBusyCursor busyCursor,
            IScheduler uiScheduler,
            IWizardPageViewModel selectSamplesPage,
            Func<IResult, bool> hasPeptide3DResults,
            IAssessIdentificationReadiness idReadinessAssessor,
            ILaunchUnifiFaqs faqLauncher)
        {
            this.samples = samples;
            this.sampleReader = sampleReader;
            this.faqLauncher = faqLauncher;
            this.usageRecorder = usageRecorder;
            this.fileBrowser = fileBrowser;
            this.busyCursor = busyCursor;
            this.selectSamplesPage = selectSamplesPage;
            this.hasPeptide3DResults = hasPeptide3DResults;
            this.idReadinessAssessor = idReadinessAssessor;

            // Starts false, turns true on every path edit, and turns false once the throttled read
            // finishes or the loaded file matches the typed text; CanMoveToNextPage stays false
            // while it is true.
            var userIsTyping = new BehaviorSubject<bool>(false);

            // WhenAny emits the current value on subscription, so Skip(1) avoids reading the
            // initial empty path; typing "a", "ab", "abc" within 500 ms sets userIsTyping true
            // three times but reads only "abc".
            this.WhenAny(me => me.UnifiExportPackagePath, x => x.Value)
                .Skip(1) // skipping startup
                .Do(_ => userIsTyping.OnNext(true))
                .Throttle(TimeSpan.FromMilliseconds(500), uiScheduler)
                .DistinctUntilChanged() // prevents processing identical files multiple times
                .SubscribeChecked(fileName =>
                {
                    // Runs on uiScheduler after the quiet period; if the path was already read
                    // through the browse dialog, the preview returns at once.
                    PreviewSamplesInUnifiExportPackage(fileName, "Typed filename");
                    userIsTyping.OnNext(false);
                });

            // when the file is read in the samples vm, we don't want to
            // display that file to the user. ToString gives the path the file was read from as it
            // was typed, which FullName is not for a relative path.
            this.WhenAny(me => me.UnifiExportPackagePath, me => me.UnifiExportPackageFileInfo, (name, info) => new { TypedFile = name.Value, LoadedFile = info.Value })
                .Where(x => x.LoadedFile != null && x.LoadedFile.ToString() == x.TypedFile)
                .SubscribeChecked(_ => userIsTyping.OnNext(false)); // end user typing when file is loaded

            // Clearing the list on any error drives SampleCount to 0, ShowPackageDetails to false
            // and CanMoveToNextPage to false, so stale samples from an earlier file are never
            // shown next to an error.
            this.WhenAny(me => me.UnifiExportPackagePathError, x => !x.Value.IsNullOrEmpty())
                .Where(hasError => hasError)
                .SubscribeChecked(_ => this.Samples.AllSamples = new List<ISampleViewModel>()); // clear list

            // Emits each time AllSamples is assigned; every assignment in this class builds a new
            // list, so each derived property below recomputes from that list.
            var allSamples = this.WhenAny(me => me.Samples.AllSamples, x => x.Value);
            this.sampleCount = allSamples.Select(x => x.Count).ToProperty(this, me => me.SampleCount);
            // Samples whose result sets are A, A and B give a count of 2.
            this.resultSetCount = allSamples.Select(x => x.Select(s => s.ResultSet).Distinct().Count()).ToProperty(this, me => me.ResultSetCount);
            // Names "S1 1", "S1 1", "S2 1" give 2 distinct values against a count of 3, so
            // duplicates are reported.
            this.hasDuplicates = allSamples.Select(x => x.Count != x.Select(s => s.NameAndReplicate).Distinct().Count()).ToProperty(this, me => me.HasDuplicates);
            // True only when some but not all samples lack lock-mass data: 2 of 4 lacking gives
            // true, 0 of 4 or 4 of 4 gives false; the all-missing case is covered by
            // HasNoLockMassCorrectionData.
            this.hasPartialLockMassCorrectionData = allSamples.Select(x =>
                {
                    var countOfAllSamples = x.Count();
                    var countOfSamplesWithoutLockMassCorrectionData = x.Count(sampleVm => !sampleVm.HasLockMassCorrectionData);

                    return countOfSamplesWithoutLockMassCorrectionData > 0 && countOfSamplesWithoutLockMassCorrectionData < countOfAllSamples;
                })
                .ToProperty(this, me => me.HasPartialLockMassCorrectionData);
            // All returns true on an empty list, so this flag is true with no samples loaded,
            // while ShowPackageDetails is false.
            this.hasNoLockMassCorrectionData = allSamples.Select(x => x.All(sampleVm => !sampleVm.HasLockMassCorrectionData)).ToProperty(this, me => me.HasNoLockMassCorrectionData);
            this.showPackageDetails = allSamples.Select(x => x.Count > 0).ToProperty(this, me => me.ShowPackageDetails);

            // Setting ShouldImportAllSamples to false also switches NextPage to the sample
            // selection page and IsLastPage to false.
            this.WhenAnyValue(me => me.HasDuplicates)
                .Where(hasDupes => hasDupes)
                .SubscribeChecked(_ => samples.ShouldImportAllSamples = false); // force the user to consider the override data

            this.WhenAny(me => me.HasPartialLockMassCorrectionData, x => x.Value)
                .Where(hasPartial => hasPartial)
                .SubscribeChecked(_ => samples.ShouldImportAllSamples = false); // force the user to consider the override data

            // in CombineLatest below, both events are required to fir before the
            // lock mass check is applied, so that it is clear the user
            // is finished typing
            this.canMoveToNextPage = userIsTyping.CombineLatest(allSamples, (stillTyping, readSamples) =>
            {
                var allHaveBeenRead = !stillTyping;
                var atLeastOneSampleHasBeenRead = readSamples.Count > 0;
                var atLeastOneSampleHasLockMassCorrectionData = readSamples.Any(s => s.HasLockMassCorrectionData);
                var allConditionsMet = allHaveBeenRead && atLeastOneSampleHasBeenRead && atLeastOneSampleHasLockMassCorrectionData;
                return allConditionsMet;
            }).ToProperty(this, me => me.CanMoveToNextPage);

            // When all samples are imported there is no next page (null) and this page ends the
            // wizard; otherwise the user moves on to choose samples.
            this.nextPage = this.WhenAny(
                    me => me.Samples.ShouldImportAllSamples,
                    x => x.Value ? null : this.selectSamplesPage)
                .ToProperty(this, me => me.NextPage);

            // Mirrors ShouldImportAllSamples, so it is always the opposite of NextPage being set.
            this.isLastPage = this.WhenAny(me => me.Samples.ShouldImportAllSamples, x => x.Value).ToProperty(this, me => me.IsLastPage);

            // The command always can execute and passes its parameter straight through; the work
            // is done by the subscription on the next line, which ignores the parameter.
            this.browseForUnifiExportPackageCommand = ReactiveCommand.Create<object, object>(p => p,
                Observable.Return(true),
                Scheduler.Immediate);

            this.browseForUnifiExportPackageCommand.SubscribeChecked(_ => BrowseForUnifiExportPackage());

            this.reportProblemCommand = ReactiveCommand.Create<object, object>(p => p,
                Observable.Return(true),
                Scheduler.Immediate);

            // The parameter is the ExceptionToReport placed on the hyperlink built in
            // ShowReportableUnifiExportPackageError; the cast expects that type.
            reportProblemCommand.SubscribeChecked(e =>
            {
                var exceptionToReport = (ExceptionToReport)e;
                exceptionReporter.ReportException(exceptionToReport.Exception, exceptionToReport.Summary, exceptionToReport.Details);
            });

            // Built once and reused; each of the two messages gets its own learn-more hyperlink
            // and command.
            this.noLockMassCorrectionDataError = this.BuildMissingLockMassCorrectionDataError("The data in this export package cannot be imported, as none of the runs has lock-mass correction.");
            this.partialLockMassCorrectionDataWarning = this.BuildMissingLockMassCorrectionDataError("Cannot import all runs; some runs are missing lock mass correction data.");
        }

        /// <summary>
        /// Setting this, from the view or from BrowseForUnifiExportPackage, starts the throttled
        /// read pipeline.
        /// </summary>
        public string UnifiExportPackagePath
        {
            get
            {
                return this.unifiExportPackagePath;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref this.unifiExportPackagePath, value);
            }
        }

        public IEnumerable<Inline> UnifiExportPackagePathError
        {
            get
            {
                return this.unifiExportPackagePathError;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref this.unifiExportPackagePathError, value);
            }
        }

        /// <summary>
        /// Besides the preview, the constructor watches this together with the typed path to end
        /// the typing state when the two match.
        /// </summary>
        public FileInfo UnifiExportPackageFileInfo
        {
            get
            {
                return this.unifiExportPackageFileInfo;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref this.unifiExportPackageFileInfo, value);
            }
        }

        public ISamplesViewModel Samples
        {
            get
            {
                return this.samples;
            }
        }

        public int SampleCount
        {
            get
            {
                return this.sampleCount.Value;
            }
        }

        public int ResultSetCount
        {
            get
            {
                return this.resultSetCount.Value;
            }
        }

        public bool HasDuplicates
        {
            get
            {
                return this.hasDuplicates.Value;
            }
        }

        public IEnumerable<Inline> HasNoLockMassCorrectionDataError
        {
            get
            {
                return this.noLockMassCorrectionDataError;
            }
        }

        public IEnumerable<Inline> HasPartialLockMassCorrectionDataWarning
        {
            get
            {
                return this.partialLockMassCorrectionDataWarning;
            }
        }

        public bool HasPartialLockMassCorrectionData
        {
            get
            {
                return this.hasPartialLockMassCorrectionData.Value;
            }
        }

        public bool HasNoLockMassCorrectionData
        {
            get
            {
                return this.hasNoLockMassCorrectionData.Value;
            }
        }

        public bool ShowPackageDetails
        {
            get
            {
                return this.showPackageDetails.Value;
            }
        }

        public ICommand BrowseForUnifiExportPackageCommand
        {
            get
            {
                return this.browseForUnifiExportPackageCommand;
            }
        }

        /// <summary>
        /// The dialog result is nullable. Only an explicit true loads the file, so cancel and null
        /// both leave the current path alone. After a failed read the same file is read again.
        /// The preview runs before the path is set. When the
        /// throttled pipeline later sees the new path, the preview returns early because FileInfo
        /// already matches.
        /// </summary>
        private void BrowseForUnifiExportPackage()
        {
            var shouldChangeFile = this.fileBrowser.ShowDialog();
            if (shouldChangeFile.GetValueOrDefault() == true)
            {
                var fileName = this.fileBrowser.FileName;
                // A file that failed to read is read again when it is chosen again.
                if (!this.UnifiExportPackagePathError.IsNullOrEmpty())
                {
                    this.UnifiExportPackageFileInfo = null;
                }
                this.PreviewSamplesInUnifiExportPackage(fileName, "File dialog");
                this.UnifiExportPackagePath = fileName;
            }
        }

        private void PreviewSamplesInUnifiExportPackage(string filePath, string inputSource)
        {
            // The comparison is against FullName and ignores case, so "C:\Data\P.UEP" matches
            // "c:\data\p.uep", but a relative typed path does not match its full path and is read
            // again.
            if (this.UnifiExportPackageFileInfo != null && string.Compare(filePath, this.UnifiExportPackageFileInfo.FullName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            // Recorded before any validation, so attempts that fail are counted too.
            this.usageRecorder.RecordReadingOfSamples(filePath, inputSource);
            // Cleared first so that if the FileInfo constructor throws, the field stays null and
            // the same path is not skipped on the next try.
            this.UnifiExportPackageFileInfo = null;

            try
            {
                this.UnifiExportPackageFileInfo = new FileInfo(filePath);
            }
            catch (SecurityException)
            {
                this.ShowUnifiExportPackageError(Properties.Resources.UnifiPackageFilePermissionsError);
                return;
            }
            catch (ArgumentException)
            {
                // occurs when path has invalid characters, is empty or contains only white spaces.
                this.ShowUnifiExportPackageError(Properties.Resources.UnifiPackageInvalidFileName);
                return;
            }
            catch (UnauthorizedAccessException)
            {
                this.ShowUnifiExportPackageError(Properties.Resources.UnifiPackageFileAccessDenied);
                return;
            }
            catch (PathTooLongException)
            {
                this.ShowUnifiExportPackageError(Properties.Resources.UnifiExportPackagePathTooLong);
                return;
            }
            catch (NotSupportedException)
            {
                // this is thrown when path contains a colon in the middle of the string
                this.ShowUnifiExportPackageError(Properties.Resources.UnifiPackageInvalidFileName);
                return;
            }

            // A missing file leaves the FileInfo set; browsing for it again rereads it because the
            // error causes BrowseForUnifiExportPackage to clear the FileInfo.
            if (!this.UnifiExportPackageFileInfo.Exists)
            {
                this.ShowUnifiExportPackageError(Properties.Resources.UnifiPackageFileNotFound);
                return;
            }

            try
            {
                // ToList forces the reader's sequence to be enumerated inside the using block, so
                // the busy cursor stays up for the whole read.
                using (this.busyCursor.GetBusy())
                {
                    // This single assignment updates every derived property through the allSamples
                    // observable.
                    this.Samples.AllSamples =
                        this.sampleReader.CreateSamples(filePath)
                            .Select(x => new SampleViewModel(x, this.idReadinessAssessor))
                            .Cast<ISampleViewModel>()
                            .ToList();
                }

                // The error is cleared only after a successful read; on failure the catch blocks
                // replace it with a new one instead.
                this.ClearUnifiExportPackageError();

                this.usageRecorder.RecordSuccessfulReadingOfSamples(
                    this.Samples.AllSamples.Select(x => x.SampleAndResultSet),
                    this.hasPeptide3DResults);
            }
            catch (UnsupportedUepException ex)
            {
                // Only this exact message maps to the compressed-package resource text; any other
                // message is shown as-is with the report link.
                if (ex.Message == "Compressed package files are not supported")
                {
                    this.ShowUnifiExportPackageError(Properties.Resources.UnifiExportPackageCompressedNotSupported);
                }
                else
                {
                    this.ShowReportableUnifiExportPackageError(ex, ex.Message);
                }
            }
            catch (Exception ex)
            {
                // An empty message makes the error read "An unrecognised error was
                // encountered...", with the exception type and message in the tooltip.
                this.ShowReportableUnifiExportPackageError(ex, string.Empty);
            }
        }

        private void ClearUnifiExportPackageError()
        {
            this.UnifiExportPackagePathError = Enumerable.Empty<Inline>();
        }

        /// <summary>
        /// A single run is enough to make the error non-empty, which empties the sample list.
        /// </summary>
        private void ShowUnifiExportPackageError(string errorMessage)
        {
            this.UnifiExportPackagePathError = new[] { new Run(errorMessage) };
            this.usageRecorder.RecordFailureToReadSamples(errorMessage);
        }

        private void ShowReportableUnifiExportPackageError(Exception exception, string message)
        {
            // For example an IOException with message "File in use" gives "IOException: File in
            // use", used for the tooltip and the usage record.
            var text = string.Format(CultureInfo.InvariantCulture, "{0}: {1}", exception.GetType().Name, exception.Message);
            var view = new Inline[]
            {
                new Run("Please "),
                new Hyperlink(new Run("report this problem"))
                {
                    Command = this.reportProblemCommand,
                    CommandParameter =
                        new ExceptionToReport(
                            exception,
                            "Error reading list of samples",
                            message)
                },
                new Run(" to help us fix the underlying issue. Thank you.")
            };

            // an unhandled exception will be reported if the user doesn't
            // determine it's an invalid package file
            var unknownError = string.IsNullOrEmpty(message)
                ? new Inline[] { new Run("An "), new Run("unrecognised error") { ToolTip = text }, new Run(" was encountered when reading this file. ") }
                : new Inline[] { new Run(message), new Run(". ") };

            // With message "Bad header" the user sees "Bad header. Please report this problem to
            // help us fix the underlying issue. Thank you.", with "report this problem" as the
            // link.
            this.UnifiExportPackagePathError = unknownError.Concat(view).ToArray();

            // Records the type-and-message text rather than the wording shown to the user.
            this.usageRecorder.RecordFailureToReadSamples(text);
        }

        /// <summary>
        /// Gets the next page.
        /// </summary>
        public IWizardPageViewModel NextPage
        {
            get
            {
                return this.nextPage.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the wizard can move to nextPAge
        /// </summary>
        public bool CanMoveToNextPage
        {
            get
            {
                return this.canMoveToNextPage.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is the last page in the wizard.
        /// </summary>
        public bool IsLastPage
        {
            get
            {
                return this.isLastPage.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the wizard should show this page
        /// </summary>
        public bool ShouldShowPage
        {
            // Always true, so the wizard never skips this page.
            get
            {
                return true;
            }
        }

        public void Dispose()
        {
            // do nothing
        }

        /// <summary>
        /// Carries the exception and its summary and details from the error hyperlink to
        /// reportProblemCommand, which passes them to the exception reporter.
        /// </summary>
        private class ExceptionToReport
        {
            private readonly Exception exception;
            private readonly string summary;
            private readonly string details;

            public ExceptionToReport(Exception exception, string summary, string details)
            {
                this.exception = exception;
                this.summary = summary;
                this.details = details;
            }

            public Exception Exception
            {
                get
                {
                    return this.exception;
                }
            }

            public string Summary
            {
                get
                {
                    return this.summary;
                }
            }

            public string Details
            {
                get
                {
                    return this.details;
                }
            }
        }

        /// <summary>
        /// Returns the message, a space, a "Learn more about this" hyperlink that opens the
        /// lock-mass FAQ through faqLauncher, and a closing period.
        /// </summary>
        private List<Inline> BuildMissingLockMassCorrectionDataError(string message)
        {
            var learnMoreCommand = new RelayCommand(_ => this.faqLauncher.LearnMoreAboutMissingLockMassCorrectionDataUnifi());

            return new List<Inline>
            {
                new Run(message),
                new Run(" "),
                new Hyperlink(new Run(@"Learn more about this"))
                {
                    Command = learnMoreCommand
                },
                new Run("."),
            };
        }
    }
}
