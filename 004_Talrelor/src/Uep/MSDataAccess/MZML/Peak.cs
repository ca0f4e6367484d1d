using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// One peak of a spectrum, identified by its peak id. Mass is the MH+ mass; Charge and
    /// MassCharge stay 0 until known.
    /// </summary>
    [DataContract]
    public class Peak
    {
        private const double ProtonMass = 1.007276;

        public static readonly IComparer<Peak> MassComparator = Comparer<Peak>.Create((a, b) => a.Mass.CompareTo(b.Mass));
        public static readonly IComparer<Peak> IntensityComparator = Comparer<Peak>.Create((a, b) => a.Intensity.CompareTo(b.Intensity));
        public static readonly IComparer<Peak> RetentionTimeComparator = Comparer<Peak>.Create((a, b) => a.RetentionTime.CompareTo(b.RetentionTime));
        public static readonly IComparer<Peak> IndexComparator = Comparer<Peak>.Create((a, b) => a.PeakId.CompareTo(b.PeakId));

        public Peak(int id)
        {
            PeakId = id;
        }

        [DataMember]
        public int PeakId { get; set; }
        [DataMember]
        public int DataType { get; set; }
        [DataMember]
        public double Mass { get; set; }
        [DataMember]
        public double MassSD { get; set; }
        [DataMember]
        public double MassCharge { get; set; }
        [DataMember]
        public double Intensity { get; set; }
        [DataMember]
        public double IntensitySD { get; set; }
        [DataMember]
        public double AverageCharge { get; set; }
        [DataMember]
        public double Charge { get; set; }
        [DataMember]
        public double RetentionTime { get; set; }
        [DataMember]
        public double RetentionTimeSD { get; set; }
        [DataMember]
        public double Probability { get; set; }
        [DataMember]
        public int DissociationMode { get; set; }
        [DataMember]
        public double FunctionNumber { get; set; }
        [DataMember]
        public double StartScan { get; set; }
        [DataMember]
        public double StopScan { get; set; }
        [DataMember]
        public double Mobility { get; set; }
        [DataMember]
        public double MobilitySD { get; set; }
        [DataMember]
        public double DriftTimeInMilliseconds { get; set; }
        [DataMember]
        public double DriftTimeInBins { get; set; }

        /// <summary>
        /// The integer charge when one was read, else the average charge.
        /// </summary>
        public double GetBestAvailableChargeValue()
        {
            return Charge > 0 ? Charge : AverageCharge;
        }

        /// <summary>
        /// The m/z when one was set, else the m/z of the MH+ mass at the best available charge.
        /// </summary>
        public double GetBestAvailableMassChargeValue()
        {
            if (MassCharge > 0)
            {
                return MassCharge;
            }
            double z = GetBestAvailableChargeValue();
            return z > 0 ? (Mass + (z - 1) * ProtonMass) / z : Mass;
        }
    }
}
