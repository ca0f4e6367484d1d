/*
 * Extension helpers that read facts from an IResult: a replicate-aware display name, the replicate
 * number itself, whether the channel set supports Peptide3D output, and whether lock-mass
 * correction was applied.
 */
using System.Globalization;
using Nonlinear.Atlanta.Utilities;
using Talrelor.Uep;
using System.Linq;

namespace UnifiReader
{
    public static class ResultExtensions
    {
        /// <summary>
        /// Holds the same key that RecordPluginUsageDataExtensions.GetReplicateNumber looks up
        /// literally, so the two must stay in step.
        /// </summary>
        public const string ReplicateNumberFieldName = "replicateNumber";
        public const string LockMassChannelName = "LockMassRefenceTableChannel";

        public static string NameWithReplicateNumber(this IResult result)
        {
            var name = result.Name;
            var replicateNumber = result.ReplicateNumber();
            // Example: name "Sample" with replicate 3 becomes "Sample [3]" before sanitising; with
            // no replicate, only the name is sanitised.
            return ValidFileNameGenerator.GenerateValidFileName(replicateNumber.HasValue ? string.Format(CultureInfo.InvariantCulture, "{0} [{1}]", name, replicateNumber) : name);
        }

        public static int? ReplicateNumber(this IResult result)
        {
            string replicateNumberString;
            // Returns null rather than -1 when the field is missing or not an integer, unlike the
            // usage-recording helper.
            if (!result.SampleFields.TryGetValue(ReplicateNumberFieldName, out replicateNumberString))
                return null;

            int replicateNumber;
            return int.TryParse(replicateNumberString, out replicateNumber) ? replicateNumber : (int?)null;
        }

        /// <summary>
        /// True only when a low-energy isotope peak channel, a trap isotope peak channel, and at
        /// least one MSe binning or MS/MS set-mass channel are all present.
        /// </summary>
        public static bool HasPeptide3dResults(this IResult result)
        {
            IChannel lowEnergyIsotopePeaksChannel = null, trapIsotopePeaksChannel = null, mseBinningChannel = null, msmsSetMassesChannel = null;
            foreach (var channel in result.Channels)
            {
                // Matched isotope peak channels skip the other checks via continue. If several match,
                // the last one wins.
                if ((channel.AcquisitionType == AcquisitionType.MSE_LOW) || (channel.AcquisitionType == AcquisitionType.MS))
                {
                    if (channel.DataType == DataType.ISOTOPE3D_PEAKS)
                    {
                        lowEnergyIsotopePeaksChannel = channel;
                        continue;
                    }
                }

                // An isotope peak channel acquired as UNSPECIFIED or MSMS counts as the trap
                // channel; one with any other acquisition type falls through and matches neither
                // binning check.
                if ((channel.AcquisitionType == AcquisitionType.UNSPECIFIED) || (channel.AcquisitionType == AcquisitionType.MSMS))
                {
                    if (channel.DataType == DataType.ISOTOPE3D_PEAKS)
                    {
                        trapIsotopePeaksChannel = channel;
                        continue;
                    }
                }

                if (channel.DataType == DataType.MSE_BINNING)
                    mseBinningChannel = channel;
                else if (channel.DataType == DataType.MSMS_SETMASSES)
                    msmsSetMassesChannel = channel;
            }

            // Example: low-energy and trap isotope channels with only an MSMS_SETMASSES channel
            // gives true; drop the trap channel and it gives false.
            return trapIsotopePeaksChannel != null && lowEnergyIsotopePeaksChannel != null && (msmsSetMassesChannel != null || mseBinningChannel != null);
        }

        public static bool IsLockMassCorrected(this IResult result)
        {
            // Exact, case-sensitive name match; Any stops at the first matching channel.
            return (from channel in result.Channels where channel.ChannelName == LockMassChannelName select channel).Any();
        }
    }
}
