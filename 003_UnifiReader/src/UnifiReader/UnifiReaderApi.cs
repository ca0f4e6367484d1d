/*
 * Base plugin that exposes UEP samples to the host: it lets the user pick samples in a wizard,
 * builds sample lists, and hands out scan readers, header streams and ion mobility calculators.
 * Two concurrent caches, readers by file path and results by id, are passed to SampleReader and
 * SampleInformation so they are reused across calls. ChooseSamples stores sample-field metadata
 * that SampleMeta later yields. Derived classes supply the method identifier, filter strengths,
 * readiness assessor and background processing. The usage recorder must be set before
 * ChooseSamples, which calls it directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nonlinear.RawDataReader.Interfaces;
using UnifiRawDataReader;
using Talrelor.Uep;
using IFileInfo = Nonlinear.Rothbury.Core.IFileInfo;
using IWin32Window = System.Windows.Forms.IWin32Window;
using UnifiReader.Properties;
using Factory = Talrelor.MSDataAccess.Factory;
using IChannel = Talrelor.Uep.IChannel;
using IReader = Talrelor.Uep.IReader;
using IResult = Talrelor.Uep.IResult;
using IResultSet = Talrelor.Uep.IResultSet;
using Polarity = Nonlinear.RawDataReader.Interfaces.Polarity;

namespace UnifiReader
{
    /// <summary>
    /// The composable plugin API for Talrelor unifi data.
    /// </summary>
    public abstract class UnifiReaderApi : IMultiBinRawSampleReader
    {
        /// <summary>
        /// File path to open UEP reader; SampleReader fills this with GetOrAdd.
        /// </summary>
        readonly ConcurrentDictionary<string, IReader> readers;
        readonly ConcurrentDictionary<Guid, IResult> samplesCache;
        IRecordPluginUsageData usageRecorder;
        IReportPluginExceptions exceptionReporter;
        protected UnifiReaderApi()
        {
            readers = new ConcurrentDictionary<string, IReader>();
            samplesCache = new ConcurrentDictionary<Guid, IResult>();
        }

        public abstract string MethodIdentifier { get; }
        protected abstract FilterStrengths FilterStrengths { get; }
        protected abstract IAssessIdentificationReadiness IdentificationReadinessAssessor { get; }

        public abstract bool IsBackgroundProcessingRequired(string fileName, DirectoryInfo analysisFolder, byte[] parameters);

        public abstract void EnsureAnyBackgroundProcessingGetsDone(string fileName, byte[] parameters,
            DirectoryInfo analysisFolder, CancellationToken cancellation, bool force);


        /// <summary>
        /// The import-all flag is seeded from saved settings and written back only when the wizard
        /// is confirmed.
        /// </summary>
        public IEnumerable<ISampleSelectedForImport> ChooseSamples(IWin32Window parent, ImportingProduct importingProduct, Polarity requestedIonizationPolarity)
        {
            var settings = GetSettings();
            var vm = new SamplesViewModel { ShouldImportAllSamples = settings.ImportAllSamples };
            var faqLauncher = new FaqLauncher(usageRecorder);
            var selectSamplesPageViewModel = new SelectSamplesPageViewModel(vm, faqLauncher, usageRecorder);
            var sampleReader = new SampleReader(readers);
            var selectExportPackagePageViewModel = new SelectExportPackagePageViewModel(vm, sampleReader, usageRecorder, exceptionReporter, new UnifiExportPackageBrowser(),
                new BusyCursor(), DispatcherScheduler.Current, selectSamplesPageViewModel, 
                r => r.HasPeptide3dResults(), IdentificationReadinessAssessor, faqLauncher);
            var wizard = new ImportFromUepWizard(selectExportPackagePageViewModel) { Owner = Application.Current.MainWindow };
            // ShowDialog returns bool?; a false or null result is treated as cancellation.
            var userChoseSamples = wizard.ShowDialog();
            if (userChoseSamples == true)
            {
                var samplesForImport = vm.ShouldImportAllSamples ? vm.AllSamples : vm.SelectedSamples;
                usageRecorder.RecordImportOfSelectedSamples(samplesForImport.Select(x => x.SampleAndResultSet).ToList());
                var samples = samplesForImport.Select(x => x.SampleAndResultSet.Sample).ToList();
                // Overwrites the metadata from any earlier choice, so SampleMeta reflects only the
                // latest confirmed import.
                sampleInfo = new SampleMetaData("SampleInfoMetaData", SampleFieldsAsJson(samples));
                settings.ImportAllSamples = vm.ShouldImportAllSamples;
                settings.Save();
                return samples;
            }

            usageRecorder.RecordCancellation();
            return Enumerable.Empty<ISampleSelectedForImport>();
        }
        public IEnumerable<ISampleAndResultSet> CreateSamples(string file)
        {
            var sampleReader = new SampleReader(readers);
            return sampleReader.CreateSamples(file);
        }

        /// <summary>
        /// The first run after an upgrade copies the previous settings forward, then clears the
        /// flag and saves, so later calls skip the upgrade.
        /// </summary>
        static Settings GetSettings()
        {
            var settings = Settings.Default;
            if (settings.UpgradeRequired)
            {
                settings.Upgrade();
                settings.UpgradeRequired = false;
                settings.Save();
            }
            return settings;
        }

        /// <summary>
        /// Keyed by sample name with the first sample winning: two samples both named "A" serialize
        /// only the first one's fields.
        /// </summary>
        string SampleFieldsAsJson(IEnumerable<IUepSample> samples)
        {
            var dict = new Dictionary<string, IReadOnlyDictionary<string, string>>();
            foreach (var s in samples)
            {
                if (!dict.ContainsKey(s.Name))
                    dict.Add(s.Name, s.SampleFields);
            }
            return JsonConvert.SerializeObject(dict);
        }

        /// <summary>
        /// Reads the ccsParameters elements written by UepReader.GetConversionDetails, keeps
        /// LOW-energy entries, parses their CDATA as JSON, and builds a calculator from the first
        /// one with a positive drift calibration a_max; returns null if none qualify.
        /// </summary>
        public IIonMobilityCalculator CreateIonMobilityCalculator(IEnumerable<XElement> parameters, short pusherFrequency)
        {
            return parameters.Where(p => string.Equals(p.Attribute("setName").Value, "ccsParameters", StringComparison.Ordinal)).Elements()
                .Where(p => string.Equals(p.Attribute("channelEnergyLevel").Value, "LOW", StringComparison.Ordinal)).Select(p => p.FirstNode).OfType<XCData>().Select(p => TryParseJson(p.Value)).Where(j => j != null).Where(ContainsDriftCalibrationObjectWithAMaxGreaterThanZero).Select(j => new IonMobilityCalculator(j)).FirstOrDefault();
        }

        /// <summary>
        /// Malformed JSON yields null instead of throwing, so a bad entry is skipped by the
        /// caller's null filter.
        /// </summary>
        static JObject TryParseJson(string value)
        {
            try
            {
                return JObject.Parse(value);
            }
            catch (JsonException) { }
            return null;
        }
        /// <summary>
        /// a_max must be a JSON float: {"DriftCalibration":{"a_max":0.5}} passes, while 0.0 fails
        /// the positive test and an integer token such as 1 fails the type test.
        /// </summary>
        static bool ContainsDriftCalibrationObjectWithAMaxGreaterThanZero(JObject settings)
        {
            JToken driftCalibration;
            JToken aMax;
            return settings.TryGetValue("DriftCalibration", out driftCalibration) && driftCalibration.Type == JTokenType.Object
                   && ((JObject)driftCalibration).TryGetValue("a_max", out aMax) && aMax.Type == JTokenType.Float
                   && Convert.ToDouble(aMax, CultureInfo.InvariantCulture) > 0;
        }

        public string Name { get { return "Talrelor UNIFI data"; } }

        public string MethodIdentifierOfSingleBinEquivalent { get { return string.Empty; } }

        public IEnumerable<Stream> Streams(string fileName, byte[] parameters)
        {
            SampleInformation sampleInformation = GetSampleInformation(fileName, parameters);
            return GetHeaderStreams(sampleInformation.GetReader(), sampleInformation.GetResult());
        }

        /// <summary>
        /// Prefers MS and MSe-low channels and falls back to IMS channels only if none exist;
        /// ToList opens the streams immediately rather than lazily.
        /// </summary>
        static IEnumerable<Stream> GetHeaderStreams(IReader msDataAccess, IResult res)
        {
            List<IChannel> channels = res.Channels.Where(c => c.IsMSData() || c.IsMSeLow()).ToList();
            if (!channels.Any())
            {
                channels = res.Channels.Where(c => c.IsIMSData()).ToList();
            }
            return channels.Select(c => msDataAccess.GetDataStream(new Guid(c.FileNameHeader))).ToList();
        }

        public IScanReader<IMultiBinExportedScan> CreateReader(string fileName, byte[] parameters)
        {
            SampleInformation sampleInformation = GetSampleInformation(fileName, parameters);
            return new UepReader(sampleInformation.GetReader(), sampleInformation.GetResult(), FilterStrengths);
        }

        /// <summary>
        /// Yields nothing until ChooseSamples has completed at least once with a confirmed
        /// selection.
        /// </summary>
        public IEnumerable<ISampleMetaData> SampleMeta
        {
            get
            {
                if (sampleInfo != null)
                {
                    yield return sampleInfo;
                }
            }
        }

        ISampleMetaData sampleInfo;

        const string rawDataFolderMovedMessage = "The extraction of analysis information is incomplete, but the UEP file is missing - MSᴱ identification will be unavailable until you restore the UEP file and re-open the experiment.";

        public BackgroundProcessingAvailability CanBackgroundProcessingBePerformed(string fileName, byte[] parameters)
        {
            // The file check comes first so that a moved UEP file reports a message rather than
            // failing inside SampleInformation.
            return File.Exists(fileName)
                         ? CanBackgroundProcessingBePerformed(GetSampleInformation(fileName, parameters))
                         : BackgroundProcessingAvailability.NotAvailable(rawDataFolderMovedMessage);
        }

        /// <summary>
        /// Default says processing is always available; derived classes may override this to
        /// inspect the sample.
        /// </summary>
        protected virtual BackgroundProcessingAvailability CanBackgroundProcessingBePerformed(SampleInformation sampleInformation)
        {
            return BackgroundProcessingAvailability.Available();
        }

        public void SetUsageDataRecorder(IRecordPluginUsageData usageRecorder)
        {
            this.usageRecorder = usageRecorder;
        }

        public void SetExceptionReporter(IReportPluginExceptions exceptionReporter)
        {
            this.exceptionReporter = exceptionReporter;
        }

        /// <summary>
        /// A new SampleInformation is made per call, but it shares both caches with the rest of
        /// this object.
        /// </summary>
        public SampleInformation GetSampleInformation(string fileName, byte[] parameters)
        {
            return new SampleInformation(fileName, parameters, readers, samplesCache);
        }

        /// <summary>
        /// Single-sample selection by name is not offered; callers must use ChooseSamples.
        /// </summary>
        public ISampleSelectedForImport ChooseSample(string fileName, Polarity requestedIonizationPolarity, IEnumerable<KeyValuePair<string, object>> additionalReaderParameters)
        {
            throw new NotSupportedException();
        }
    }
}
