/*
 * Runs the host's jobs against the plug-in as the host would reach it: through a MEF export of
 * ICoMetMultiBinRawSampleReader, on one package built once per test run. Sample parameters from
 * CreateSamples drive the other jobs: scan readers, header streams, conversion details,
 * ion-mobility calculators and background-processing answers. Each test checks the reader's output
 * as space-joined text, which keeps retention time, energy level, polarity, precursor, progress
 * and points in one comparable line. The usage test feeds the recorder extension methods a
 * recorder that writes each action and its attributes as text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.Encryption;
using Nonlinear.RawDataReader.Interfaces;
using Talrelor.MSDataAccess;
using UnifiReader;
using Xunit;
using static Tests.UepPackageBuilder;

namespace Tests
{
    /// <summary>
    /// The host-facing jobs (P1–P6, P8, P10) through the plug-in's MEF export, on one package:
    /// "Run A" [2] (MSᴱ low and high, positive, and the lock-mass reference channel), "Run B" (one
    /// IMS channel of 200 drift bins, negative, with CCS calibration) and "Run C" (DDA: MS and MS/MS).
    /// </summary>
    public class PluginJobTests
    {
        /// <summary>
        /// Static, so every test shares one package file; the plug-in is composed anew for each
        /// test instance.
        /// </summary>
        static readonly string Package = BuildPackage();
        readonly ICoMetMultiBinRawSampleReader plugin = Compose();

        /// <summary>
        /// One scan with all its points in a single bin.
        /// </summary>
        static (double, double, (double, double)[][]) Scan(double rt, double setMass, params (double, double)[] points)
        {
            return (rt, setMass, new[] { points });
        }

        /// <summary>An IMS scan: the points in drift bin 5, the other 199 bins empty.</summary>
        static (double, double, (double, double)[][]) ImsScan(double rt, params (double, double)[] points)
        {
            return (rt, 0, Enumerable.Range(0, 200).Select(bin => bin == 5 ? points : NoPoints).ToArray());
        }

        /// <summary>
        /// Run A's replicateNumber 2 makes its sample name "Run A [2]"; its third channel is the
        /// lock-mass reference, flagged by its name and lockMassData.
        /// </summary>
        static string BuildPackage()
        {
            var b = new UepPackageBuilder();
            Guid set = b.ResultSet("Study");
            b.Result(set, "Run A", new Dictionary<string, string> { { "replicateNumber", "2" }, { "sampleName", "A" } },
                Channel(Guid.NewGuid(), "MS_SCANNING_BLOCKED", b.ScanStreams(new[] { Scan(0.2, 0, (100.5, 10)), Scan(0.6, 0, (101.5, 11), (102.5, 12)) }),
                    ("ionisationMode", "+"), ("mseLevel", "low")),
                Channel(Guid.NewGuid(), "MS_SCANNING_BLOCKED", b.ScanStreams(new[] { Scan(0.4, 0, (200.5, 20)) }), ("ionisationMode", "+"), ("mseLevel", "high")),
                Channel(Guid.NewGuid(), "MS_SCANNING_BLOCKED", StreamElement("MSScanningStream", Guid.NewGuid(), DataStream(Guid.NewGuid())),
                    ("channelName", ResultExtensions.LockMassChannelName), ("lockMassData", "true")));
            // Run B's two IMS scans carry the calibration settings; the second scan has no points
            // in any bin.
            b.Result(set, "Run B", new Dictionary<string, string>(), Channel(Guid.NewGuid(), "IMS_SCANNING_BLOCKED",
                b.ScanStreams(new[] { ImsScan(0.3, (300.5, 30)), ImsScan(0.7) }, CalibrationSettings), ("ionisationMode", "-"), ("scanningMethod", "ms")));
            // Run C pairs an MS channel with an MS/MS channel whose scan has set mass 450.5.
            b.Result(set, "Run C", new Dictionary<string, string>(),
                Channel(Guid.NewGuid(), "MS_SCANNING_BLOCKED", b.ScanStreams(new[] { Scan(0.1, 0, (400.5, 40)) }), ("ionisationMode", "-"), ("scanningMethod", "ms")),
                Channel(Guid.NewGuid(), "MS_SCANNING_BLOCKED", b.ScanStreams(new[] { Scan(0.15, 450.5, (150.5, 15)) }), ("ionisationMode", "-"), ("scanningMethod", "msms")));
            return b.Save(UepReadTests.TempPath());
        }

        /// <summary>
        /// As the host finds the plug-in: its ICoMetMultiBinRawSampleReader export. An
        /// AssemblyCatalog would reflect over the plug-in's WPF types, which Mono lacks.
        /// </summary>
        static ICoMetMultiBinRawSampleReader Compose()
        {
            // The catalog holds only the plug-in's API type, so the container has exactly one
            // ICoMetMultiBinRawSampleReader to export.
            var container = new CompositionContainer(new TypeCatalog(typeof(MetabolomicsDriftTimeReaderApi)));
            return container.GetExportedValue<ICoMetMultiBinRawSampleReader>();
        }

        /// <summary>P1 is no member of the host contract: the plug-in's own class offers it.</summary>
        List<ISampleAndResultSet> CreateSamples() { return ((UnifiReaderApi)plugin).CreateSamples(Package).ToList(); }

        /// <summary>
        /// Keys samples by display name; ToDictionary would throw on a repeated name, and the run
        /// names here are unique.
        /// </summary>
        Dictionary<string, UnifiRawDataReader.IUepSample> Samples() { return CreateSamples().ToDictionary(s => s.Sample.Name, s => s.Sample); }

        [Fact]
        public void P1_CreateSamplesListsEveryRun()
        {
            var samples = CreateSamples();
            Assert.Equal(new[] { "Run A [2]", "Run B", "Run C" }, samples.Select(s => s.Sample.Name));
            // The wizard's result-set group header shows the result set's text: its name.
            Assert.All(samples, s => Assert.Equal("Study", s.OriginatingResultSet.ToString()));
            var a = samples[0].Sample;
            var parameters = new SampleParameters(a.Parameters);
            Assert.Equal("Run A [2]", parameters.SampleNameWithReplicateNumber);
            // The injectionId field holds the sample id as 32 hexadecimal digits without hyphens.
            Assert.Equal(a.SampleFields["injectionId"], parameters.SampleId.ToString("N"));
            // The tag folds the id's 16 bytes into four by XOR, the highest byte first.
            byte[] id = parameters.SampleId.ToByteArray();
            // Takes bytes 3, 2, 1 and 0 each XORed with the bytes 4, 8 and 12 places later,
            // printed as two hexadecimal digits each.
            string tag = string.Concat(new[] { 3, 2, 1, 0 }.Select(i => (id[i] ^ id[i + 4] ^ id[i + 8] ^ id[i + 12]).ToString("X2")));
            Assert.Equal(new object[] { "Run A", 2, Path.GetFullPath(Package), tag, "A" },
                new object[] { a.InjectionName, a.ReplicateNumber, a.FileName, a.FileNameTag, a.SampleFields["sampleName"] });
            // The flags are MSᴱ, DDA, drift time and lock-mass data: Run A is MSᴱ with lock-mass
            // data, Run B has drift time and Run C is DDA.
            Assert.Equal(new[] { "True False False True", "False False True False", "False True False False" },
                samples.Select(s => string.Join(" ", s.Sample.IsMseData, s.Sample.IsDdaData, s.Sample.HasDriftTime, s.Sample.HasLockMassCorrectionData)));
            Assert.True(samples[1].Sample.IsDataBinned);
        }

        /// <summary>
        /// Reads until TryReadNext returns null, then checks that one more call stays at null
        /// before the reader is disposed.
        /// </summary>
        static List<IMultiBinExportedScan> ReadAll(IScanReader<IMultiBinExportedScan> reader)
        {
            var scans = new List<IMultiBinExportedScan>();
            using (reader)
            {
                for (var scan = reader.TryReadNext(); scan != null; scan = reader.TryReadNext())
                    scans.Add(scan);
                Assert.Null(reader.TryReadNext());
            }
            return scans;
        }

        /// <summary>
        /// Joins scan number, retention time in minutes, energy, polarity, precursor, percent
        /// complete, filter multiplier, bin count and the points flattened over all bins.
        /// </summary>
        static string Describe(IMultiBinExportedScan s)
        {
            var d = s.ScanDescription;
            return string.Join(" ", d.ScanNumber, d.RetentionTime.TotalMinutes, d.EnergyLevel, d.IonizationPolarity, d.PrecursorMz, d.PercentComplete,
                s.FilterStrengthMultiplier, s.Masses.Length, string.Join(",", s.Masses.SelectMany(m => m)), string.Join(",", s.Intensities.SelectMany(i => i)));
        }

        [Fact]
        public void P2_ReaderGivesEveryScanInRetentionTimeOrder()
        {
            var samples = Samples();
            // With the parameters P1 gave: MSᴱ low and high channels, the lock-mass reference left out.
            Assert.Equal(new[] { "0 0.2 Low Positive NaN 0 1 1 100.5 10", "1 0.4 High Positive NaN 33 0.8 1 200.5 20", "2 0.6 Low Positive NaN 66 1 1 101.5,102.5 11,12" },
                ReadAll(plugin.CreateReader(Package, samples["Run A [2]"].Parameters)).Select(Describe));
            // With the 16-byte run id: 200 drift bins per scan, the points in bin 5.
            var ims = ReadAll(plugin.CreateReader(Package, new Guid(samples["Run B"].SampleFields["injectionId"]).ToByteArray()));
            // The second IMS scan has 200 empty bins, so both point lists are empty and the line
            // ends in two spaces.
            Assert.Equal(new[] { "0 0.3 Low Negative NaN 0 0.125 200 300.5 30", "1 0.7 Low Negative NaN 50 0.125 200  " }, ims.Select(Describe));
            // Points stay in their bin, and masses come back as float values.
            Assert.Equal(new[] { 300.5f }, ims[0].Masses[5]);
        }

        [Fact]
        public void AScanTheChannelReaderRefusesEndsTheReadWithItsStatus()
        {
            // An IMS channel of 10 drift bins: the plug-in asks for 200, and bin 10 is refused.
            var b = new UepPackageBuilder();
            // One scan with ten empty drift bins, fewer than the 200 bins the plug-in reads.
            b.Result(b.ResultSet("Short"), "Run D", new Dictionary<string, string>(), Channel(Guid.NewGuid(), "IMS_SCANNING_BLOCKED",
                b.ScanStreams(new[] { (0.3, 0.0, Enumerable.Repeat(NoPoints, 10).ToArray()) }), ("ionisationMode", "+")));
            string file = b.Save(UepReadTests.TempPath());
            using (var reader = plugin.CreateReader(file, ((UnifiReaderApi)plugin).CreateSamples(file).Single().Sample.Parameters))
            {
                // The failure surfaces only on the first read, carrying the channel reader's
                // status 1 and its message.
                var e = Assert.Throws<AccurateMassChannelReaderException>(() => reader.TryReadNext());
                Assert.Equal(1, e.Status);
                Assert.Equal("Reading the scan data failed with status 1.", e.Message);
            }
        }

        [Fact]
        public void MsmsScansAreHighEnergyWithTheirSetMassAsPrecursor()
        {
            // The MS/MS scan reads as high energy with its set mass 450.5 as precursor; two scans
            // give percent complete 0 and 50.
            Assert.Equal(new[] { "0 0.1 Low Negative NaN 0 1 1 400.5 40", "1 0.15 High Negative 450.5 50 0.8 1 150.5 15" },
                ReadAll(plugin.CreateReader(Package, Samples()["Run C"].Parameters)).Select(Describe));
        }

        [Fact]
        public void P3_StreamsAreTheHeaderStreamsOfMsOrElseImsChannels()
        {
            var samples = Samples();
            // (scan count, bins) at the head of each header stream.
            Func<string, IEnumerable<string>> heads = name => plugin.Streams(Package, samples[name].Parameters)
                .Select(s => { var r = new BinaryReader(s); return r.ReadInt32() + "x" + r.ReadInt32(); });
            // Run A gives the low channel with two scans and the high channel with one; the
            // lock-mass channel has no header stream here.
            Assert.Equal(new[] { "2x1", "1x1" }, heads("Run A [2]"));
            Assert.Equal(new[] { "2x200" }, heads("Run B"));
        }

        XElement ConversionDetails(string name)
        {
            // The returned XElement is used after the reader is disposed.
            using (var reader = plugin.CreateReader(Package, Samples()[name].Parameters))
                return reader.GetConversionDetails();
        }

        [Fact]
        public void P4_ConversionDetailsCarryEachChannelsCalibration()
        {
            var ms = ConversionDetails("Run A [2]");
            // MS channels give one empty ccsParameters element per energy level and no message.
            Assert.Equal(new[] { "LOW {}", "HIGH {}" }, ms.Element("extraParameters").Elements("ccsParameters").Select(e => e.Attribute("channelEnergyLevel").Value + " " + e.Value));
            Assert.Null(ms.Element("message"));
            var ims = ConversionDetails("Run B");
            Assert.Equal("ccsParameters", ims.Element("extraParameters").Attribute("setName").Value);
            // The IMS channel's ccsParameters hold its calibration settings text, and a message
            // says a calibration exists.
            Assert.Equal(new[] { "LOW " + CalibrationSettings }, ims.Element("extraParameters").Elements("ccsParameters").Select(e => e.Attribute("channelEnergyLevel").Value + " " + e.Value));
            Assert.Equal("Cross section area calibration exists.", ims.Element("message").Element("text").Value);
        }

        [Fact]
        public void P5_IonMobilityCalculatorFollowsTheChannelsCalibration()
        {
            var parameters = ConversionDetails("Run B").Elements("extraParameters").ToList();
            var calculator = plugin.CreateIonMobilityCalculator(parameters, 0);
            using (var handler = Factory.CreateDriftTimeAndCCSHandler(CalibrationSettings))
            {
                Assert.True(calculator.HasCalibration);
                // In this calibration drift time grows linearly with the bin: bin 3 gives 3 ×
                // 0.069.
                Assert.Equal(3 * 0.069, calculator.ConvertBinToDriftTime(3), 9);
                // A drift time just past bin 3's still maps back to bin 3.
                Assert.Equal(3, calculator.ConvertDriftTimeToBin(3 * 0.069 + 0.001));
                // Aligned drift time for bin 3 at mass 500 must match the handler built from the
                // same settings.
                Assert.Equal(handler.RawDriftBinToAlignedDriftTime(new double[] { 3 }, new double[] { 500 })[0], calculator.ConvertBinToAlignedDriftTime(3, 500));
                double reduced = handler.RawDriftBinToReducedCCS(new double[] { 3 }, new double[] { 500 }, new double[] { 1 })[0];
                // The calibrated value must equal the handler's two-step path, reduced CCS and
                // then CCS with charge 2.
                Assert.Equal(handler.ReducedCCSToCCS(new[] { reduced }, new double[] { 500 }, new[] { 2 })[0], calculator.ConvertBinToCalibratedValue(3, 500, 2, TimeSpan.FromMinutes(1)));
            }
            // No calculator without a channel whose a_max is a positive number.
            Assert.Null(plugin.CreateIonMobilityCalculator(ConversionDetails("Run A [2]").Elements("extraParameters"), 0));
            // With the calibration text's 1.5 replaced by 0.0, no calculator is made either.
            parameters.Descendants("ccsParameters").Single().ReplaceNodes(new XCData(CalibrationSettings.Replace("1.5", "0.0")));
            Assert.Null(plugin.CreateIonMobilityCalculator(parameters, 0));
            // A calculator whose constructor failed before it had a handler is finalized without an
            // exception (outside the test host, one on the finalizer thread ends the process).
            var unfinished = (IonMobilityCalculator)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(IonMobilityCalculator));
            GC.SuppressFinalize(unfinished);
            // Invoking Finalize directly must return without throwing.
            typeof(IonMobilityCalculator).GetMethod("Finalize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(unfinished, null);
        }

        [Fact]
        public void P6_BackgroundProcessingAndSingleFileAnswers()
        {
            byte[] parameters = Samples()["Run A [2]"].Parameters;
            // A path that no longer exists gives an unavailable answer with a message.
            var missing = plugin.CanBackgroundProcessingBePerformed(Package + ".moved", parameters);
            Assert.False(missing.IsAvailable);
            Assert.StartsWith("The extraction of analysis information is incomplete, but the UEP file is missing", missing.Message);
            Assert.True(plugin.CanBackgroundProcessingBePerformed(Package, parameters).IsAvailable);
            // Background processing is not needed for this package in the given folder.
            Assert.False(plugin.IsBackgroundProcessingRequired(Package, new DirectoryInfo(Path.GetTempPath()), parameters));
            Assert.Throws<NotSupportedException>(() => plugin.ChooseSample(Package, Polarity.Positive, null));
            Assert.Equal(new[] { "Talrelor UNIFI data", "78DD6E33-BCD2-458A-A404-349BF436DAAD", "" },
                new[] { plugin.Name, plugin.MethodIdentifier, plugin.MethodIdentifierOfSingleBinEquivalent });
            Assert.Empty(plugin.SampleMeta);
        }

        class Recorder : IRecordPluginUsageData
        {
            public readonly List<string> Actions = new List<string>();

            public void RecordAction(IRecordPluginUserAction action)
            {
                // Writes the action's name followed by " name=value" for each attribute, in the
                // order given.
                Actions.Add(action.Name + string.Concat(action.Attributes.Select(a => " " + a.Name + "=" + a.Value)));
            }
        }

        [Fact]
        public void P8_UsageIsRecordedThroughTheHostsRecorder()
        {
            var recorder = new Recorder();
            // The wizard's view models (WPF) call these with the host's recorder; here they are called alike.
            var samples = CreateSamples();
            recorder.RecordReadingOfSamples(Package, "Typed filename");
            // The delegate reports whether a result set has Peptide3D results; none do here.
            recorder.RecordSuccessfulReadingOfSamples(samples, r => r.HasPeptide3dResults());
            recorder.RecordImportOfSelectedSamples(samples.Take(2).ToList());
            recorder.RecordFailureToReadSamples("bad");
            recorder.RecordSelectAllRuns("button");
            recorder.RecordFaqLaunch("http://faq");
            recorder.RecordCancellation();
            string set = samples[0].OriginatingResultSet.Id.ToString();
            // File and result-set names are recorded only as MD5 hashes; runs without a replicate
            // number record -1 as replicate minimum and maximum.
            Assert.Equal(new[]
            {
                "ListSamples InputSource=Typed filename FileName=" + Package.ToMd5Hash(),
                "ListSamplesSucceeded RunCount=3 UniqueNameCount=3 UniqueInjectionNameCount=3 ResultSetCount=1 ResultSetNames=" + "Study".ToMd5Hash(),
                "ListSamplesFromResultSet ResultSetId=" + set + " ResultSetName=" + "Study".ToMd5Hash() + " RunCount=3 UniqueNameCount=3 UniqueInjectionNameCount=3"
                    + " ReplicateCounts=1,1,1 ReplicateMin=2,-1,-1 ReplicateMax=2,-1,-1 Peptide3dAvailable=0 IonMobilityAvailable=1 DDACount=1 MSeCount=1 LockMassCorrectedCount=1",
                "ImportSelectedSamples RunCount=2 UniqueNameCount=2 RunNames=" + "Run A [2]".ToMd5Hash() + ", " + "Run B".ToMd5Hash() + " SampleResultSetIds=" + set + ", " + set
                    + " UniqueResultSetCount=1 Peptide3dAvailable=0 IonMobilityAvailable=1 DDACount=0 MSeCount=1",
                "ListSamplesFailed Error=bad", "SelectAllRuns ActionSource=button", "WebLink.Open Parameters=http://faq", "Cancel"
            }, recorder.Actions.Where(a => !a.StartsWith("UepSampleFields")));
            // The sample-fields action appears exactly once and is checked only by its prefix.
            Assert.Single(recorder.Actions, a => a.StartsWith("UepSampleFields Samples=2 Fields="));
        }

        [Fact]
        public void P10_Peptide3DFilesGoUnderTheRunsMseFolder()
        {
            var analysis = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            // Files go into a folder named after the run with a .mse suffix, inside the analysis
            // folder.
            var files = new Peptide3DFiles("Run A [2]", analysis);
            // Disposing the returned objects closes the created files, so File.Exists can see
            // them.
            files.CreateResultsFile().Dispose();
            files.CreateDoneFile().Dispose();
            string folder = Path.Combine(analysis.FullName, "Run A [2].mse");
            Assert.True(File.Exists(Path.Combine(folder, "Run A [2]_Pep3D_Spectrum.bin")));
            Assert.True(File.Exists(Path.Combine(folder, "Peptide3D.done")));
            Assert.Equal(Path.Combine(folder, "Peptide3D.done"), files.DoneFile.FullName);
        }
    }
}
