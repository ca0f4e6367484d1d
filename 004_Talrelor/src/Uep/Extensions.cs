/*
 * Extension methods that classify a result by the kinds of channels it holds, and classify a
 * single channel by acquisition type, energy level and whether it is reference data. The
 * result-level checks scan the result's Channels collection and look only at each channel's
 * AcquisitionType or DataType. The channel-level checks compare one property, or a pair of
 * properties, against fixed enum values.
 */
namespace Talrelor.Uep
{
    using System;
    using System.Linq;

    public static class Extensions
    {
        /// <summary>
        /// Reference channels count here too: one MS_4D channel of any kind makes the result IMS,
        /// unlike IsIMSData, which skips reference data.
        /// </summary>
        public static bool IsIMS(this IResult r)
        {
            if (r.Channels.Where(a => a.DataType == DataType.MS_4D).Count() > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Both kinds must be present. A result with only MS channels, or only MSMS channels,
        /// returns false.
        /// </summary>
        public static bool IsDDA(this IResult r)
        {
            if (r.Channels.Where(a => a.AcquisitionType == AcquisitionType.MSMS).Count() > 0 && r.Channels.Where(a => a.AcquisitionType == AcquisitionType.MS).Count() > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// As with IsDDA, both the high and the low MSe channel types must appear somewhere in the
        /// result.
        /// </summary>
        public static bool IsMSe(this IResult r)
        {
            if (r.Channels.Where(a => a.AcquisitionType == AcquisitionType.MSE_HIGH).Count() > 0 && r.Channels.Where(a => a.AcquisitionType == AcquisitionType.MSE_LOW).Count() > 0)
                return true;
            else
                return false;
        }

        public static bool IsMSeLow(this IChannel c)
        {
            if (c.AcquisitionType == AcquisitionType.MSE_LOW)
                return true;
            else
                return false;
        }

        public static bool IsMSeHigh(this IChannel c)
        {
            if (c.AcquisitionType == AcquisitionType.MSE_HIGH)
                return true;
            else
                return false;
        }

        public static bool IsMSMS(this IChannel c)
        {
            if (c.AcquisitionType == AcquisitionType.MSMS)
                return true;
            else
                return false;
        }

        public static bool IsMS(this IChannel c)
        {
            if (c.AcquisitionType == AcquisitionType.MS)
                return true;
            else
                return false;
        }

        /// <summary>
        /// MSE_HIGH and MSMS map to HIGH, MSE_LOW and MS map to LOW, and any other acquisition type
        /// gives UNSPECIFIED.
        /// </summary>
        public static AcquisitionEnergy GetEnergyLevel(this IChannel c)
        {
            if (IsMSeHigh(c) || IsMSMS(c))
            {
                return AcquisitionEnergy.HIGH;
            }
            else if (IsMSeLow(c) || IsMS(c))
            {
                return AcquisitionEnergy.LOW;
            }
            else
                return AcquisitionEnergy.UNSPECIFIED;
        }

        /// <summary>
        /// These four checks split channels by the ReferenceData flag and by MS_4D versus MS_3D. A
        /// channel with any other DataType matches none of them.
        /// </summary>
        public static bool IsIMSData(this IChannel c)
        {
            if (c.ReferenceData == false && c.DataType == DataType.MS_4D)
                return true;
            else
                return false;
        }

        public static bool IsMSData(this IChannel c)
        {
            if (c.ReferenceData == false && c.DataType == DataType.MS_3D)
                return true;
            else
                return false;
        }

        public static bool IsMSReference(this IChannel c)
        {
            if (c.ReferenceData == true && c.DataType == DataType.MS_3D)
                return true;
            else
                return false;
        }

        public static bool IsIMSReference(this IChannel c)
        {
            if (c.ReferenceData == true && c.DataType == DataType.MS_4D)
                return true;
            else
                return false;
        }
    }
}
