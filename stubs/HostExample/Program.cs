// Stands in for the host program that loads the UnifiReader plug-in through MEF, which is not
// available: it composes the plug-in's ICoMetMultiBinRawSampleReader export and, for the .uep
// package named on the command line, lists the runs and reads their scans, header streams,
// conversion details and ion-mobility calibration, as the host would.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;
using UnifiReader;

namespace HostExample
{
    class Program
    {
        [Import]
        ICoMetMultiBinRawSampleReader reader = null;

        static int Main(string[] args)
        {
            var host = new Program();
            // A catalog over the exported type: the whole of UnifiReader.dll can't be reflected over
            // under Mono, which lacks the WPF assemblies its wizard types derive from.
            using (var container = new CompositionContainer(new TypeCatalog(typeof(MetabolomicsDriftTimeReaderApi))))
            {
                container.ComposeParts(host);
            }
            try
            {
                host.Run(args[0]);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
                return 1;
            }
        }

        void Run(string file)
        {
            reader.SetUsageDataRecorder(new Recorder());
            reader.SetExceptionReporter(new Recorder());
            Console.WriteLine($"{reader.Name} ({reader.MethodIdentifier}), single-bin equivalent '{reader.MethodIdentifierOfSingleBinEquivalent}'");
            // Listing the runs is not part of the host contract; the host asks the plug-in's API.
            foreach (var run in ((UnifiReaderApi)reader).CreateSamples(file).ToList())
            {
                var sample = run.Sample;
                Console.WriteLine($"\n[{run.OriginatingResultSet.Name}] {sample.Name} (tag {sample.FileNameTag}): MSe {sample.IsMseData}, DDA {sample.IsDdaData}, drift time {sample.HasDriftTime}, lock mass {sample.HasLockMassCorrectionData}");
                XElement details;
                using (var scans = reader.CreateReader(sample.FileName, sample.Parameters))
                {
                    var all = Enumerable.Repeat(0, int.MaxValue).Select(_ => scans.TryReadNext()).TakeWhile(s => s != null).ToList();
                    Console.WriteLine($"  {all.Count} scans, {all.First().ScanDescription.RetentionTime.TotalMinutes}-{all.Last().ScanDescription.RetentionTime.TotalMinutes} min; background processable {scans.IsRawDataFormatBackgroundProcessable}");
                    var first = all.First();
                    var d = first.ScanDescription;
                    Console.WriteLine($"  first scan: #{d.ScanNumber} {d.EnergyLevel} {d.IonizationPolarity}, precursor {d.PrecursorMz}, {d.PercentComplete}% done, filter strength {first.FilterStrengthMultiplier}, "
                        + $"{first.Masses.Length} bins, {first.Masses.Sum(m => m.Length)} points, first point {first.Masses.First(m => m.Length > 0)[0]}/{first.Intensities.First(i => i.Length > 0)[0]}");
                    details = scans.GetConversionDetails();
                }
                var streams = reader.Streams(sample.FileName, sample.Parameters).ToList();
                Console.WriteLine($"  header streams: {streams.Count}");
                streams.ForEach(s => s.Dispose());
                Console.WriteLine("  conversion details: " + string.Join(", ", details.Descendants("ccsParameters").Select(p => $"{p.Attribute("channelEnergyLevel").Value} {p.Value.Length} chars"))
                    + string.Concat(details.Elements("message").Select(m => $"; {m.Attribute("level").Value}: {m.Value}")));
                // The calibration comes in the conversion details' extraParameters elements.
                var c = reader.CreateIonMobilityCalculator(details.Elements("extraParameters"), 25000);
                if (c != null)
                {
                    Console.WriteLine($"  ion mobility (calibration {c.HasCalibration}): bin 40 = {c.ConvertBinToDriftTime(40)} ms, aligned at m/z 301.1 = {c.ConvertBinToAlignedDriftTime(40, 301.1):0.####} ms, "
                        + $"CCS at m/z 301.1 z 1 = {c.ConvertBinToCalibratedValue(40, 301.1, 1, TimeSpan.FromMinutes(0.1)):0.##}; {c.ConvertBinToDriftTime(40)} ms = bin {c.ConvertDriftTimeToBin(c.ConvertBinToDriftTime(40))}");
                    ((IDisposable)c).Dispose();
                }
                var availability = reader.CanBackgroundProcessingBePerformed(sample.FileName, sample.Parameters);
                Console.WriteLine($"  background processing: required {reader.IsBackgroundProcessingRequired(sample.FileName, null, sample.Parameters)}, available {availability.IsAvailable} {availability.Message}");
            }
        }

        /// <summary>The host's usage recorder and problem reporter: prints what the plug-in hands in.</summary>
        class Recorder : IRecordPluginUsageData, IReportPluginExceptions
        {
            public void RecordAction(IRecordPluginUserAction action)
            {
                Console.WriteLine($"usage: {action.Name} {action.TimeTaken} {string.Join(" ", action.Attributes)}");
            }

            public void ReportException(Exception exception, string summary, string details)
            {
                Console.WriteLine($"problem: {summary}: {details} ({exception.Message})");
            }
        }
    }
}
