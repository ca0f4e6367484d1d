/*
 * Builds small packages with UepPackageBuilder, saves each to its own temporary file and opens it
 * through Factory.CreateUepReader. The tests then check what the reader returns: result sets,
 * results with their sample fields, and channels whose types and modes come from attributes. They
 * also check raw stream bytes, record fields read through a RecordReader, and that damaged or
 * unsupported files are refused. BuildRun supplies the package the first two tests share, and
 * hands back the ids of the two raw streams so assertions can fetch their bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Talrelor.MSDataAccess;
using Talrelor.Uep;
using Talrelor.Uep.MSDataAccess;
using Xunit;
using static Tests.UepPackageBuilder;

namespace Tests
{
    public class UepReadTests
    {
        /// <summary>
        /// A fresh GUID name on every call keeps tests from overwriting each other's packages;
        /// nothing here deletes the files afterwards.
        /// </summary>
        internal static string TempPath() { return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".uep"); }

        /// <summary>
        /// One result set with results "Run A" (MS, IMS and an MSe binning record channel) and
        /// "Run B" (no channels).
        /// </summary>
        static UepPackageBuilder BuildRun(out Guid msHeader, out Guid msData)
        {
            var b = new UepPackageBuilder();
            msHeader = b.Stream(new byte[] { 1, 2, 3, 4, 5 });
            msData = b.Stream(new byte[] { 9, 8, 7 });
            // Records {int lowIndex, double mass, bool accurate, int products} and their products.
            var records = new MemoryStream();
            var w = new BinaryWriter(records);
            // Both records are written in declared field order: int, double, bool, int. The last
            // int is the record's product count, 1 for the first record and 2 for the second,
            // which accounts for the three product masses written below.
            w.Write(7); w.Write(500.25); w.Write(true); w.Write(1);
            w.Write(8); w.Write(612.5); w.Write(false); w.Write(2);
            var products = new MemoryStream();
            // Each new BinaryWriter writes at the MemoryStream's current position, so the three
            // doubles end up back to back, 24 bytes in all.
            foreach (double m in new[] { 101.5, 202.5, 303.5 }) new BinaryWriter(products).Write(m);
            Guid binning = b.Stream(records.ToArray());
            Guid productStream = b.Stream(products.ToArray());
            Guid set = b.ResultSet("Study");
            // The first channel points its header and data at the two byte streams. The second
            // channel uses fresh ids that are never written. The third declares a field layout
            // matching the record bytes, plus a nested products stream of productMass doubles.
            b.Result(set, "Run A", new Dictionary<string, string> { { "replicateNumber", "2" } },
                Channel(Guid.NewGuid(), "MS_SCANNING_BLOCKED", StreamElement("MSScanningStream", msHeader, DataStream(msData)),
                    ("channelName", "MS"), ("ionisationMode", "+"), ("scanningMethod", "ms"), ("setMass", "500.25")),
                Channel(Guid.NewGuid(), "IMS_SCANNING_BLOCKED", StreamElement("MSScanningStream", Guid.NewGuid(), new XAttribute("blockRecordCount", 200), DataStream(Guid.NewGuid())),
                    ("ionisationMode", "-"), ("mseLevel", "low"), ("lockMassData", "true")),
                Channel(Guid.NewGuid(), "MS_SCANNING", StreamElement("MSeBinningStream", binning, Field("lowIndex", "int"), Field("mass", "double"),
                    Field("accurate", "bool"), Field("products", "int"), DataStream(productStream, "products", Field("productMass", "double")))));
            // Run B has no channels and no replicateNumber field, which lets the test check how
            // missing fields read back.
            b.Result(set, "Run B", new Dictionary<string, string> { { "sampleName", "B" } });
            return b;
        }

        [Fact]
        public void ReaderGivesResultSetsResultsChannelsAndStreams()
        {
            var builder = BuildRun(out var msHeader, out var msData);
            // Adds a metadata entry for the header stream, under a path built from the stream id
            // in N form.
            builder.Entry(@"\StreamMetaData\" + N(msHeader) + "_StreamMetaData.xml", new XElement(Ei + "stream", new XAttribute("streamID", msHeader),
                new XAttribute("itemID", Guid.NewGuid()), new XElement(Ei + "digest", new XElement(Ei + "value", "x"))));
            string path = builder.Save(TempPath());
            IReader reader = Factory.CreateUepReader(path);

            // The package's numbers have a decimal point whatever the machine's culture.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so reading setMass "500.25" with the
            // current culture would not give 500.25. The finally block restores the thread's
            // culture even if reading throws.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            IResultSet set;
            try
            {
                // Single also asserts that the package holds exactly one result set.
                set = reader.ReadResultSets().Single();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal("Study", set.Name);
            var runA = set.Results.Single(r => r.Name == "Run A");
            var runB = set.Results.Single(r => r.Name == "Run B");
            Assert.Equal("2", runA.SampleFields["replicateNumber"]);
            // A sample field that a result lacks reads back as an empty string, not as a missing
            // key.
            Assert.Equal("", runB.SampleFields["replicateNumber"]);
            Assert.Equal("B", runB.SampleFields["sampleName"]);
            Assert.Equal(runA.Id.ToString("N"), runA.SampleFields["injectionId"]);
            Assert.Empty(runB.Channels);

            var ms = runA.Channels[0];
            var ims = runA.Channels[1];
            // MS_SCANNING_BLOCKED with "+" gives MS_3D, MS and POS. IMS_SCANNING_BLOCKED with "-",
            // mseLevel low and lockMassData true gives MS_4D, MSE_LOW, NEG and reference data.
            Assert.Equal(new object[] { "MS", DataType.MS_3D, AcquisitionType.MS, AcquisitionMode.POS, false },
                new object[] { ms.ChannelName, ms.DataType, ms.AcquisitionType, ms.MSMode, ms.ReferenceData });
            Assert.Equal(new object[] { DataType.MS_4D, AcquisitionType.MSE_LOW, AcquisitionMode.NEG, true },
                new object[] { ims.DataType, ims.AcquisitionType, ims.MSMode, ims.ReferenceData });
            Assert.Equal(500.25, ms.SetMass);
            Assert.Equal(runA.SectionId, ms.SectionId);
            Assert.Equal(N(msHeader), ms.FileNameHeader);
            Assert.Equal(N(msData), ms.FileNameData);
            // The casts require GetDataStream to return a MemoryStream. The second lookup turns
            // FileNameData back into a Guid, which shows the name round-trips to the stream id.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ((MemoryStream)reader.GetDataStream(msHeader)).ToArray());
            Assert.Equal(new byte[] { 9, 8, 7 }, ((MemoryStream)reader.GetDataStream(new Guid(ms.FileNameData))).ToArray());
            // The header stream's data is stored under its path id.
            Assert.Equal(Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(new byte[] { 1, 2, 3, 4, 5 })),
                reader.GetType().GetMethod("RecalculateDigest").Invoke(reader, new object[] { msHeader }));

            // Every file read has closed its handle: with the package closed, the file opens for writing alone.
            var package = reader.GetType().GetField("_packageFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
            package.GetType().GetMethod("Close").Invoke(package, null);
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void RecordStreamChannelReadsItsRecords()
        {
            IReader reader = Factory.CreateUepReader(BuildRun(out _, out _).Save(TempPath()));
            var channel = reader.ReadResultSets()[0].Results.Single(r => r.Name == "Run A").Channels[2];
            Assert.Equal(DataType.MSE_BINNING, channel.DataType);

            // Initialise is given GetDataStream so the record reader can fetch both the record
            // stream and the nested products stream by id.
            var records = ((RecordReader)channel.ChannelReader).Initialise(reader.GetDataStream);
            Assert.Equal(new[] { 7, 8 }, records.ReadFieldInt32("lowIndex"));
            Assert.Equal(new[] { 500.25, 612.5 }, records.ReadFieldDouble("mass"));
            Assert.Equal(new[] { true, false }, records.ReadFieldBool("accurate"));
            // The last argument selects a record. Record 0's count of 1 gives it 101.5, and record
            // 1's count of 2 gives it the next two masses.
            Assert.Equal(new[] { 101.5 }, records.ReadFieldDouble("products", "productMass", 0));
            Assert.Equal(new[] { 202.5, 303.5 }, records.ReadFieldDouble("products", "productMass", 1));
        }

        [Fact]
        public void DamagedOrForeignPackagesAreRefused()
        {
            // An entry changed after its hash was taken.
            var builder = new UepPackageBuilder();
            builder.ResultSet("Run A");
            string path = builder.Save(TempPath());
            var latin1 = Encoding.GetEncoding(28591);
            // The single-byte text round trip leaves every other byte unchanged. Because both
            // names are five characters long, offsets stay the same and only the hashed content
            // differs.
            File.WriteAllBytes(path, latin1.GetBytes(latin1.GetString(File.ReadAllBytes(path)).Replace("Run A", "Run C")));
            // The exception is matched by type name, so any exception type with that name passes.
            Assert.Equal("InvalidHashValueException", Assert.ThrowsAny<Exception>(() => Factory.CreateUepReader(path)).GetType().Name);

            // An entry name ending in .zip is enough for the reader to refuse the package with
            // this exact message.
            string zipped = new UepPackageBuilder().Entry(@"\ItemMetaData\" + N(Guid.NewGuid()) + "_ItemMetaData.xml.zip", new byte[] { 80, 75 }).Save(TempPath());
            Assert.Equal("Compressed package files are not supported", Assert.Throws<UnsupportedUepException>(() => Factory.CreateUepReader(zipped)).Message);

            string plain = TempPath();
            // A file of 200 'x' characters is not a package at all and must fail with an
            // IOException.
            File.WriteAllText(plain, new string('x', 200));
            Assert.Throws<IOException>(() => Factory.CreateUepReader(plain));
        }
    }
}
