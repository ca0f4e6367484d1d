/*
 * Converts the scans of one UEP result into multi-bin exported scans, one per call to TryReadNext,
 * in the order an RTOrderedReader hands them out across the result's channels. For each scan it
 * builds a description from the channel's energy level, acquisition mode and the ordered reader's
 * position. It then reads every bin of that scan as float arrays: 200 bins for drift-time (MS_4D)
 * channels and one bin for the others. GetConversionDetails separately walks the same reader's
 * accurate mass readers to export their CCS calibration settings as XML. Dispose releases the
 * ordered reader.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Nonlinear.RawDataReader.Interfaces;
using UnifiRawDataReader;
using Talrelor.MSDataAccess;
using Talrelor.Uep;
using EnergyLevel = Nonlinear.RawDataReader.Interfaces.EnergyLevel;
using MSScan = UnifiRawDataReader.MSScan;
using Polarity = Nonlinear.RawDataReader.Interfaces.Polarity;

namespace UnifiReader
{
    /// <summary>
    /// Reader of Talrelor UEP files.
    /// 
    /// Talrelor has an SDK (MSDataAccess and UEP) to read the information in their binary formats.
    /// This class use their libraries in order to extract and convert the data into an XML format that GARTEZA uses.
    /// The conversation is based off read scans being returned in the order they appear in the file.
    /// </summary>
    class UepReader : IScanReader<IMultiBinExportedScan>
    {
        readonly UnifiRawDataReader.RTOrderedReader rtOrderedReader;
        readonly Talrelor.Uep.IResult result;
        readonly FilterStrengths filterStrengths;
        /// <summary>
        /// Bin counts passed to ReadMsScan: plain channels hold one spectrum per scan, while MS_4D
        /// channels are read as this many drift-time bins.
        /// </summary>
        const int TofBins = 1;
        const int DriftTimeBins = 200;
        /// <summary>
        /// Info text added to the conversion details only when every channel carries a non-null
        /// reduced CCS array.
        /// </summary>
        const string ccsCalibrationExists = "Cross section area calibration exists.";
       
        public UepReader(Talrelor.Uep.IReader reader, Talrelor.Uep.IResult res, FilterStrengths filterStrengths)
        {
            result = res;
            rtOrderedReader = new RTOrderedReader(reader, res);
            this.filterStrengths = filterStrengths;
        }

        public bool IsRawDataFormatBackgroundProcessable { get { return result.IsMSe(); } }

        public IProcessedMsScan PostProcessMs(IProcessedMsScan scan) { return scan; }

        public IProcessedMsmsScan PostProcessMsms(IProcessedMsmsScan scan) { return scan; }

        public XElement GetConversionDetails()
        {
            var retval = new XElement("conversionDetails");
            var extraParameters = new XElement("extraParameters", new XAttribute("setName", "ccsParameters"),
                rtOrderedReader.AccurateMassReaders.Select(r =>
                {
                    // A handler is created only for IMS channels; other channels still get a
                    // ccsParameters element, with "{}" as content, so each channel's energy level
                    // is present.
                    using (var handler = r.Key.IsIMSData() ? r.Value.CreateDriftTimeAndCCSHandler() : null)
                    {
                        // NUL characters are trimmed from both ends so that only the settings text
                        // is embedded in the CDATA and, below, handed to JObject.Parse.
                        return new XElement("ccsParameters", new XAttribute("channelEnergyLevel", r.Key.GetEnergyLevel()),
                            new XCData(handler == null ? "{}" : handler.GetDriftAndCCSCalibrationSettings().Trim(new[] { '\0' })));
                    }
                }));
            retval.Add(extraParameters);
            // All returns true for an empty sequence, so with no accurate mass readers the message
            // is still added; any non-IMS channel yields false and suppresses it.
            if (rtOrderedReader.AccurateMassReaders.Select(accurateMassReader =>
                {
                    using (var handler = accurateMassReader.Key.IsIMSData() ? accurateMassReader.Value.CreateDriftTimeAndCCSHandler() : null)
                    {
                        return handler != null && UepDriftAndCcsCalibrationSettingsReader.ContainsNonNullReducedCollisionCrossSectionArray(
                            JObject.Parse(handler.GetDriftAndCCSCalibrationSettings().Trim(new[] { '\0' })));
                    }
                }).All(b => b))
                retval.Add(new XElement("message", new XAttribute("level", "info"), new XAttribute("isTalrelorSpecific", "true"), new XElement("text", ccsCalibrationExists)));
            return retval;
        }

        public IMultiBinExportedScan TryReadNext()
        {
            IAccurateMassChannelReader channelReader;
            Talrelor.Uep.IChannel channel;
            int scan;
            double time;
            IMultiBinExportedScan retval = null;
            // When the ordered reader has no scans left, retval stays null, which tells the caller
            // the result is exhausted.
            if (rtOrderedReader.GetNext(out channel, out channelReader, out scan, out time))
            {
                var scanDescription = new MSScanDescription
                {
                    EnergyLevel = (channel.GetEnergyLevel() == AcquisitionEnergy.LOW || channel.AcquisitionType == AcquisitionType.MS) ? EnergyLevel.Low : EnergyLevel.High,
                    ScanNumber = rtOrderedReader.CurrentIdx,
                    PrecursorMz = rtOrderedReader.SetMass,
                    IonizationPolarity = channel.MSMode == Talrelor.Uep.AcquisitionMode.POS ? Polarity.Positive : Polarity.Negative
                };
                // For example, CurrentIdx 100 of 400 total scans gives 100 * 100 / 400 = 25; from
                // the last index onward it is clamped to 100.
                scanDescription.PercentComplete = scanDescription.ScanNumber <= rtOrderedReader.TotalScans - 1 ? (scanDescription.ScanNumber * 100 / rtOrderedReader.TotalScans) : 100;
                scanDescription.RetentionTime = TimeSpan.FromMinutes(time);
                retval = ReadMsScan(scanDescription, channelReader, scan, channel.DataType == Talrelor.Uep.DataType.MS_4D ? DriftTimeBins : TofBins);
                // Filter strength is derived from the finished scan, so it has to come after
                // ReadMsScan.
                retval.FilterStrengthMultiplier = filterStrengths.ScanFilterStrength(retval);
            }
            return retval;
        }

        /// <summary>
        /// Result arrays are jagged as [bin][point], with masses and intensities at matching
        /// indexes, and values narrowed from double to float.
        /// </summary>
        static MSScan ReadMsScan(IScanDescription sd, IAccurateMassChannelReader accMassReader, int scan, int binCount)
        {
            var massesPerBin = new float[binCount][];
            var intensitiesPerBin = new float[binCount][];
            for (var bin = 0; bin < binCount; bin++)
            {
                // Fresh empty arrays for each bin, passed by ref, so GetScan fills them and no
                // data from the previous bin is carried over.
                var massList = new double[0];
                var intensityList = new double[0];


                accMassReader.GetScan(scan, bin, ref massList, ref intensityList);
                // A non-zero status after any bin aborts the whole scan with an exception, so no
                // partial scan is returned.
                if (accMassReader.Status != 0)
                {
                    throw new AccurateMassChannelReaderException(accMassReader.Status);
                }
                
                int size = massList.Length;
                var massesForBin = massesPerBin[bin] = new float[size];
                var intensitiesForBin = intensitiesPerBin[bin] = new float[size];
                for (var point = 0; point < size; ++point)
                {
                    massesForBin[point] = (float) massList[point];
                    intensitiesForBin[point] = (float) intensityList[point];
                }
            }
            var retval = new MSScan { Intensities = intensitiesPerBin, Masses = massesPerBin, ScanDescription = sd };

            return retval;
        }

        public void Dispose() { rtOrderedReader.Dispose(); }
    }
}
