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
        const string Settings = "{\"DriftCalibration\":{\"a_max\":1.5,\"pusherInterval\":0.069,\"edc\":1.57,\"reducedCollisionCrossSection\":[100.0,120.0,150.0,190.0]}}";
        static readonly (double, double)[] Empty = new (double, double)[0];
        static readonly string Package = BuildPackage();
        readonly ICoMetMultiBinRawSampleReader plugin = Compose();

        static (double, double, (double, double)[][]) Scan(double rt, double setMass, params (double, double)[] points)
        {
            return (rt, setMass, new[] { points });
        }

        /// <summary>An IMS scan: the points in drift bin 5, the other 199 bins empty.</summary>
        static (double, double, (double, double)[][]) ImsScan(double rt, params (double, double)[] points)
        {
            return (rt, 0, Enumerable.Range(0, 200).Select(bin => bin == 5 ? points : Empty).ToArray());
        }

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
            b.Result(set, "Run B", new Dictionary<string, string>(), Channel(Guid.NewGuid(), "IMS_SCANNING_BLOCKED",
                b.ScanStreams(new[] { ImsScan(0.3, (300.5, 30)), ImsScan(0.7) }, Settings), ("ionisationMode", "-"), ("scanningMethod", "ms")));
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
            var container = new CompositionContainer(new TypeCatalog(typeof(MetabolomicsDriftTimeReaderApi)));
            return container.GetExportedValue<ICoMetMultiBinRawSampleReader>();
        }

        Dictionary<string, UnifiRawDataReader.IUepSample> Samples()
        {
            return ((UnifiReaderApi)plugin).CreateSamples(Package).ToDictionary(s => s.Sample.Name, s => s.Sample);
        }

        [Fact]
        public void P1_CreateSamplesListsEveryRun()
        {
            var samples = ((UnifiReaderApi)plugin).CreateSamples(Package).ToList();
            Assert.Equal(new[] { "Run A [2]", "Run B", "Run C" }, samples.Select(s => s.Sample.Name));
            Assert.All(samples, s => Assert.Equal("Study", s.OriginatingResultSet.Name));
            var a = samples[0].Sample;
            Assert.Equal(new object[] { "Run A", 2, Path.GetFullPath(Package), 8, "A" },
                new object[] { a.InjectionName, a.ReplicateNumber, a.FileName, a.FileNameTag.Length, a.SampleFields["sampleName"] });
            var parameters = new SampleParameters(a.Parameters);
            Assert.Equal("Run A [2]", parameters.SampleNameWithReplicateNumber);
            Assert.Equal(a.SampleFields["injectionId"], parameters.SampleId.ToString("N"));
            Assert.Equal(new[] { "True False False True", "False False True False", "False True False False" },
                samples.Select(s => string.Join(" ", s.Sample.IsMseData, s.Sample.IsDdaData, s.Sample.HasDriftTime, s.Sample.HasLockMassCorrectionData)));
            Assert.True(samples[1].Sample.IsDataBinned);
        }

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
            Assert.Equal(new[] { "0 0.3 Low Negative NaN 0 0.125 200 300.5 30", "1 0.7 Low Negative NaN 50 0.125 200  " }, ims.Select(Describe));
            Assert.Equal(new[] { 300.5f }, ims[0].Masses[5]);
        }

        [Fact]
        public void MsmsScansAreHighEnergyWithTheirSetMassAsPrecursor()
        {
            Assert.Equal(new[] { "0 0.1 Low Negative NaN 0 1 1 400.5 40", "1 0.15 High Negative 450.5 50 0.8 1 150.5 15" },
                ReadAll(plugin.CreateReader(Package, Samples()["Run C"].Parameters)).Select(Describe));
        }
    }
}
