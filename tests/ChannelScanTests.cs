/*
 * Writes a package with one MS channel and one IMS channel through UepPackageBuilder, opens it
 * with the reader factory and checks the channel reader against the scans that were written. The
 * scan tables carry retention time, set mass and the points per drift bin, so each test can
 * compare reader output with its own input. Other tests alter a channel's ids to reach the lookup
 * errors, and round-trip the drift-time and CCS calibration settings both through a channel and
 * through a handler made from the settings text.
 */
using System;
using System.Linq;
using Talrelor.MSDataAccess;
using Talrelor.Uep;
using Xunit;
using static Tests.UepPackageBuilder;

namespace Tests
{
    /// <summary>Channel scans and drift/CCS calibration (S2, S3) through the native stand-in.</summary>
    public class ChannelScanTests
    {
        // Three scans of one bin, the second without points.
        static readonly (double, double, (double, double)[][])[] MsScans =
        {
            (0.5, 0, new[] { new[] { (100.5, 10.0), (200.25, 30.0) } }),
            (1.0, 0, new[] { NoPoints }),
            (1.5, 0, new[] { new[] { (300.75, 5.0) } })
        };
        // Two scans of three drift bins.
        static readonly (double, double, (double, double)[][])[] ImsScans =
        {
            (0.6, 400.5, new[] { new[] { (101.0, 1.0) }, NoPoints, new[] { (102.0, 2.0), (103.0, 3.0) } }),
            (1.2, 500.5, new[] { NoPoints, new[] { (104.0, 4.0) }, new[] { (105.0, 5.0) } })
        };

        /// <summary>
        /// Channels come back in the order they were passed to Result, so index 0 is the MS channel
        /// and index 1 the IMS channel; the caller owns the returned reader.
        /// </summary>
        static IReader Build(out IChannel ms, out IChannel ims)
        {
            var b = new UepPackageBuilder();
            b.Result(b.ResultSet("Study"), "Run", null,
                Channel(Guid.NewGuid(), "MS_SCANNING_BLOCKED", b.ScanStreams(MsScans)),
                Channel(Guid.NewGuid(), "IMS_SCANNING_BLOCKED", b.ScanStreams(ImsScans, CalibrationSettings)));
            IReader reader = Factory.CreateUepReader(b.Save(UepReadTests.TempPath()));
            var channels = reader.ReadResultSets()[0].Results[0].Channels;
            ms = channels[0];
            ims = channels[1];
            return reader;
        }

        /// <summary>
        /// Pairs masses with intensities into the same tuple shape as the scan tables; Zip stops at
        /// the shorter array.
        /// </summary>
        static (double, double)[] Points(double[] masses, double[] intensities) { return masses.Zip(intensities, (m, i) => (m, i)).ToArray(); }

        [Fact]
        public void ChannelReaderGivesTheWrittenScans()
        {
            IReader reader = Build(out var ms, out var ims);
            using (var r = reader.CreateAccurateMassChannelReader(ms))
            {
                // Item1 of each scan is its retention time: 0.5, 1.0 and 1.5.
                Assert.Equal(MsScans.Select(s => s.Item1), r.GetRTs());
                for (int scan = 0; scan < MsScans.Length; scan++)
                {
                    double[] masses = null, intensities = null;
                    // Passing null arrays lets the reader supply them; the empty second scan must
                    // come back as no points.
                    r.GetScan(scan, ref masses, ref intensities);
                    Assert.Equal(MsScans[scan].Item3[0], Points(masses, intensities));
                }
                // TIC sums each scan's intensities: 10 + 30 = 40 for scan 0, 0 for the empty scan
                // 1 and 5 for scan 2.
                Assert.Equal(new[] { 40.0, 0, 5 }, r.GetScanStatsField("TIC"));
                // Raw arrays reused from an earlier scan come back empty for the empty scan.
                int[] indices = { 1, 2 }, counts = { 10, 30 };
                byte[] flags = { 0, 0 };
                r.GetRawScan(1, ref indices, ref counts, ref flags);
                Assert.Equal(new[] { 0, 0, 0 }, new[] { indices.Length, counts.Length, flags.Length });
            }
            using (var r = reader.CreateAccurateMassChannelReader(ims))
            {
                Assert.Equal(ImsScans.Select(s => s.Item1), r.GetRTs());
                // Item2 is the set mass, 400.5 and 500.5 for the two IMS scans.
                Assert.Equal(ImsScans.Select(s => s.Item2), r.GetSetMasses());
                for (int scan = 0; scan < ImsScans.Length; scan++)
                {
                    for (int bin = 0; bin < 3; bin++)
                    {
                        double[] masses = null, intensities = null;
                        // The overload with a bin reads one drift bin; bin 1 of scan 0 and bin 0
                        // of scan 1 were written empty.
                        r.GetScan(scan, bin, ref masses, ref intensities);
                        Assert.Equal(ImsScans[scan].Item3[bin], Points(masses, intensities));
                    }
                }
            }
        }

        [Fact]
        public void UnknownChannelOrSectionIsReported()
        {
            IReader reader = Build(out var ms, out _);
            // The property is set through reflection so the same channel object can name a channel
            // the package does not contain.
            ms.GetType().GetProperty("Id").SetValue(ms, Guid.NewGuid());
            Assert.Throws<ChannelNotFoundException>(() => reader.CreateAccurateMassChannelReader(ms));
            // With both the id and the section id replaced, the reader reports a parse error
            // instead of a missing channel.
            ms.GetType().GetProperty("SectionId").SetValue(ms, Guid.NewGuid());
            Assert.Throws<ChannelParseException>(() => reader.CreateAccurateMassChannelReader(ms));
        }

        static void Near(double[] expected, double[] actual)
        {
            // Rounding to nine decimals absorbs the floating-point error of a conversion and its
            // inverse.
            Assert.Equal(expected.Select(v => Math.Round(v, 9)), actual.Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void CalibrationSettingsRoundTripAndAConversionInverts()
        {
            IReader reader = Build(out _, out var ims);
            string settings;
            using (var r = reader.CreateAccurateMassChannelReader(ims))
            using (var fromChannel = r.CreateDriftTimeAndCCSHandler())
            {
                settings = fromChannel.GetDriftAndCCSCalibrationSettings();
            }
            // The text read back from the channel must equal the settings the builder wrote,
            // character for character.
            Assert.Equal(CalibrationSettings, settings);

            using (var h = Factory.CreateDriftTimeAndCCSHandler(settings))
            {
                double[] bins = { 1.5, 2, 3 };
                // Bin to drift time and back must return 1.5, 2 and 3, fractional bins included.
                Near(bins, h.RawDriftTimeToRawDriftBin(h.RawDriftBinToRawDriftTime(bins)));
            }
        }
    }
}
