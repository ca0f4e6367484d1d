/*
 * Holds the measured properties of one mass peak: m/z, mass, intensity and counts with their
 * spreads, retention-time and drift-time extents, mobility, collision cross sections, filter
 * flags, state flags and signal-to-noise ratios. Each value sits in a private field behind a
 * public property. The setters for retention time, drift time, drift FWHM and MS peak width also
 * raise a matching presence flag. XmlSerializer skips the presence flags but writes the values, so
 * a deserialized peak gets its flags from those setters. The copy constructor and Compare both
 * walk the same list of values.
 */
using System.Xml.Serialization;

namespace Talrelor.Uep.MSDataAccess
{
    public class MassPeak
    {
        private uint massPeakID;
        private double accurateMz;
        private double uncalibratedMz;
        private double massIndex;
        private double massIndexSD;
        private double mass;
        private double massSD;
        private double intensity;
        private double intensitySD;
        private double counts;
        private double countsSD;
        private double retentionTimeSD;
        private double retentionTimeFWHM;
        private double retentionTimeStart;
        private double retentionTimeEnd;
        private double retentionTimeClusterStart;
        private double retentionTimeClusterEnd;
        private double retentionTimeInflectionUp;
        private double retentionTimeInflectionDown;
        private double mobility;
        /// <summary>
        /// Exposed as filterFlags and copied and compared as one whole integer, so peaks that
        /// differ in any single bit compare unequal.
        /// </summary>
        private uint flags;
        private double driftTimeSD;
        private double driftTimeInMilliSeconds;
        private double collisionCrossSection;
        private double reducedCollisionCrossSection;
        private FragmentationModes fragmentationMode;
        private double driftTimeStart;
        private double driftTimeEnd;
        private bool isAccurate;
        private bool isSaturated;
        private bool isLockMassCorrected;
        /// <summary>
        /// Stays false until the RetentionTime setter runs, so a new peak reports no retention time
        /// even though the value reads as 0.
        /// </summary>
        private bool hasRetentionTime = false;
        private double retentionTime;

        /// <summary>
        /// Raised by either the DriftTime or the DriftFWHM setter. DriftTimeSD, DriftTimeStart,
        /// DriftTimeEnd and DriftTimeInMilliSeconds leave it untouched.
        /// </summary>
        private bool hasDriftTime = false;
        private double driftTime;
        private double driftFWHM;
       
        /// <summary>
        /// Defaults to true, so a new peak counts as monoisotopic until IsMonoisotopic is set
        /// false.
        /// </summary>
        private bool isMonoisotopic = true;
        /// <summary>
        /// Raised only by the MSPeakWidth setter.
        /// </summary>
        private bool hasMSPeakWidth = false;
        private double msPeakWidth;

        private double chrSNR;
        private double msSNR;
        private double drSNR;

        /// <summary>
        /// Leaves every numeric value at 0, every presence flag false and IsMonoisotopic true. A
        /// public parameterless constructor is also what XmlSerializer needs to create instances.
        /// </summary>
        public MassPeak()
        {
        }

        // Copy constructor
        public MassPeak(MassPeak other)
        {
            // Copies every private field through its property, so the copy starts with the same
            // values as the source; the source must not be null.
            this.MassPeakID = other.MassPeakID;
            this.accurateM_z = other.accurateM_z;
            this.uncalibratedM_z = other.uncalibratedM_z;
            this.MassIndex = other.MassIndex;
            this.MassIndexSD = other.MassIndexSD;
            this.Mass = other.Mass;
            this.MassSD = other.MassSD;
            this.Intensity = other.Intensity;
            this.IntensitySD = other.IntensitySD;
            this.Counts = other.Counts;
            this.CountsSD = other.CountsSD;
            // This setter marks the copy as having a retention time even when the source's flag is
            // false.
            this.RetentionTime = other.RetentionTime;
            this.RetentionTimeSD = other.RetentionTimeSD;
            this.RetentionTimeFWHM = other.RetentionTimeFWHM;
            this.RetentionTimeStart = other.RetentionTimeStart;
            this.RetentionTimeEnd = other.RetentionTimeEnd;
            this.RetentionTimeClusterStart = other.RetentionTimeClusterStart;
            this.RetentionTimeClusterEnd = other.RetentionTimeClusterEnd;
            this.RetentionTimeInflectionDown = other.RetentionTimeInflectionDown;
            this.RetentionTimeInflectionUp = other.RetentionTimeInflectionUp;
            this.Mobility = other.Mobility;
            this.filterFlags = other.filterFlags;
            // DriftTime, and DriftFWHM below, both raise this peak's drift-time flag whatever the
            // source holds.
            this.DriftTime = other.DriftTime;
            this.DriftTimeSD = other.DriftTimeSD;
            this.DriftTimeInMilliSeconds = other.DriftTimeInMilliSeconds;
            this.CollisionCrossSection = other.CollisionCrossSection;
            this.ReducedCollisionCrossSection = other.ReducedCollisionCrossSection;
            this.FragmentationMode = other.FragmentationMode;
            this.DriftFWHM = other.DriftFWHM;
            this.DriftTimeStart = other.DriftTimeStart;
            this.DriftTimeEnd = other.DriftTimeEnd;
            this.IsAccurate = other.IsAccurate;
            this.IsSaturated = other.IsSaturated;
            this.IsMonoisotopic = other.IsMonoisotopic;
            this.IsLockMassCorrected = other.IsLockMassCorrected;
            // Raises the copy's MS peak width flag in the same way.
            this.MSPeakWidth = other.MSPeakWidth;
            this.ChrSNR = other.ChrSNR;
            this.MsSNR = other.MsSNR;
            this.DrSNR = other.DrSNR;
            // The setters above set the presence flags, so the source's flags are copied last.
            this.HasRetentionTime = other.HasRetentionTime;
            this.HasDriftTime = other.HasDriftTime;
            this.HasMSPeakWidth = other.HasMSPeakWidth;
        }

        /// <summary>
        /// Checks the values in the copy constructor's order and returns false at the first
        /// mismatch. Doubles use exact ==, so NaN never matches, and 0.1 + 0.2 does not match 0.3.
        /// The three presence flags are not compared, so two peaks that differ only in
        /// HasRetentionTime compare equal. The other peak must not be null.
        /// </summary>
        public bool Compare(MassPeak other)
        {
            if (this.MassPeakID != other.MassPeakID)
            {
                return false;
            }
            if (this.accurateM_z != other.accurateM_z)
            {
                return false;
            }
            if (this.uncalibratedM_z != other.uncalibratedM_z)
            {
                return false;
            }
            if (this.MassIndex != other.MassIndex)
            {
                return false;
            }
            if (this.MassIndexSD != other.MassIndexSD)
            {
                return false;
            }
            if (this.Mass != other.Mass)
            {
                return false;
            }
            if (this.MassSD != other.MassSD)
            {
                return false;
            }
            if (this.Intensity != other.Intensity)
            {
                return false;
            }
            if (this.IntensitySD != other.IntensitySD)
            {
                return false;
            }
            if (this.Counts != other.Counts)
            {
                return false;
            }
            if (this.CountsSD != other.CountsSD)
            {
                return false;
            }
            // Compares the stored value even when neither peak has its retention-time flag set.
            // Two fresh peaks both read 0 here and so match.
            if (this.RetentionTime != other.RetentionTime)
            {
                return false;
            }
            if (this.RetentionTimeSD != other.RetentionTimeSD)
            {
                return false;
            }
            if (this.RetentionTimeFWHM != other.RetentionTimeFWHM)
            {
                return false;
            }
            if (this.RetentionTimeStart != other.RetentionTimeStart)
            {
                return false;
            }
            if (this.RetentionTimeEnd != other.RetentionTimeEnd)
            {
                return false;
            }
            if (this.RetentionTimeClusterStart != other.RetentionTimeClusterStart)
            {
                return false;
            }
            if (this.RetentionTimeClusterEnd != other.RetentionTimeClusterEnd)
            {
                return false;
            }
            if (this.RetentionTimeInflectionDown != other.RetentionTimeInflectionDown)
            {
                return false;
            }
            if (this.RetentionTimeInflectionUp != other.RetentionTimeInflectionUp)
            {
                return false;
            }
            if (this.Mobility != other.Mobility)
            {
                return false;
            }
            if (this.filterFlags != other.filterFlags)
            {
                return false;
            }
            // Drift time and DriftFWHM are compared by value alone, without HasDriftTime.
            if (this.DriftTime != other.DriftTime)
            {
                return false;
            }
            if (this.DriftTimeSD != other.DriftTimeSD)
            {
                return false;
            }
            if (this.DriftTimeInMilliSeconds != other.DriftTimeInMilliSeconds)
            {
                return false;
            }
            if (this.CollisionCrossSection != other.CollisionCrossSection)
            {
                return false;
            }
            if (this.ReducedCollisionCrossSection != other.ReducedCollisionCrossSection)
            {
                return false;
            }
            // Compared with != on FragmentationModes, the same kind AMRT uses for its own mode.
            if (this.FragmentationMode != other.FragmentationMode)
            {
                return false;
            }
            if (this.DriftFWHM != other.DriftFWHM)
            {
                return false;
            }
            if (this.DriftTimeStart != other.DriftTimeStart)
            {
                return false;
            }
            if (this.DriftTimeEnd != other.DriftTimeEnd)
            {
                return false;
            }
            if (this.IsAccurate != other.IsAccurate)
            {
                return false;
            }
            if (this.IsSaturated != other.IsSaturated)
            {
                return false;
            }
            if (this.IsMonoisotopic != other.IsMonoisotopic)
            {
                return false;
            }
            if (this.IsLockMassCorrected != other.IsLockMassCorrected)
            {
                return false;
            }
            // Compared by value alone, without HasMSPeakWidth.
            if (this.MSPeakWidth != other.MSPeakWidth)
            {
                return false;
            }
            if (this.ChrSNR != other.ChrSNR)
            {
                return false;
            }
            if (this.MsSNR != other.MsSNR)
            {
                return false;
            }
            if (this.DrSNR != other.DrSNR)
            {
                return false;
            }
            return true;
        }

        #region Properties
        /// <summary>
        /// MassPeakID
        /// </summary>
        public uint MassPeakID
        {
            get { return massPeakID; }
            set { massPeakID = value; }
        }

        /// <summary>
        /// Accurate m/z
        /// </summary>
        public double accurateM_z
        {
            get { return accurateMz; }
            set { accurateMz = value; }
        }

        /// <summary>
        /// Uncalibrated m/z
        /// </summary>
        public double uncalibratedM_z
        {
            get { return uncalibratedMz; }
            set { uncalibratedMz = value; }
        }

        /// <summary>
        /// MassIndex
        /// </summary>
        public double MassIndex
        {
            get { return massIndex; }
            set { massIndex = value; }
        }

        /// <summary>
        /// MassIndexSD
        /// </summary>
        public double MassIndexSD
        {
            get { return massIndexSD; }
            set { massIndexSD = value; }
        }

        /// <summary>
        /// Mass
        /// </summary>
        public double Mass
        {
            get { return mass; }
            set { mass = value; }
        }

        /// <summary>
        /// MassSD
        /// </summary>
        public double MassSD
        {
            get { return massSD; }
            set { massSD = value; }
        }

        /// <summary>
        /// Intensity
        /// </summary>
        public double Intensity
        {
            get { return intensity; }
            set { intensity = value; }
        }

        /// <summary>
        /// IntensitySD
        /// </summary>
        public double IntensitySD
        {
            get { return intensitySD; }
            set { intensitySD = value; }
        }

        /// <summary>
        /// Counts
        /// </summary>
        public double Counts
        {
            get { return counts; }
            set { counts = value; }
        }

        /// <summary>
        /// CountsSD
        /// </summary>
        public double CountsSD
        {
            get { return countsSD; }
            set { countsSD = value; }
        }

        /// <summary>
        /// Left out of XML output; after deserializing, the flag is true only if a RetentionTime
        /// element was read and passed through its setter.
        /// </summary>
        [XmlIgnoreAttribute]
        public bool HasRetentionTime
        {
            get { return hasRetentionTime; }
            set { hasRetentionTime = value; }
        }

        /// <summary>
        /// Any assignment, including 0, marks the peak as having a retention time. Clearing the
        /// flag needs an explicit HasRetentionTime = false after the value is set.
        /// </summary>
        public double RetentionTime
        {
            get { return retentionTime; }
            set
            {
                retentionTime = value;
                hasRetentionTime = true;
            }
        }

        /// <summary>
        /// RetentionTimeSD
        /// </summary>
        public double RetentionTimeSD
        {
            get { return retentionTimeSD; }
            set { retentionTimeSD = value; }
        }

        /// <summary>
        /// RetentionTimeFWHM
        /// </summary>
        public double RetentionTimeFWHM
        {
            get { return retentionTimeFWHM; }
            set { retentionTimeFWHM = value; }
        }

        /// <summary>
        /// RetentionTimeStart
        /// </summary>
        public double RetentionTimeStart
        {
            get { return retentionTimeStart; }
            set { retentionTimeStart = value; }
        }

        /// <summary>
        /// RetentionTimeEnd
        /// </summary>
        public double RetentionTimeEnd
        {
            get { return retentionTimeEnd; }
            set { retentionTimeEnd = value; }
        }

        /// <summary>
        /// RetentionTimeClusterStart
        /// </summary>
        public double RetentionTimeClusterStart
        {
            get { return retentionTimeClusterStart; }
            set { retentionTimeClusterStart = value; }
        }

        /// <summary>
        /// RetentionTimeClusterEnd
        /// </summary>
        public double RetentionTimeClusterEnd
        {
            get { return retentionTimeClusterEnd; }
            set { retentionTimeClusterEnd = value; }
        }

        /// <summary>
        /// RetentionTimeInflectionUp
        /// </summary>
        public double RetentionTimeInflectionUp
        {
            get { return retentionTimeInflectionUp; }
            set { retentionTimeInflectionUp = value; }
        }

        /// <summary>
        /// RetentionTimeInflectionDown
        /// </summary>
        public double RetentionTimeInflectionDown
        {
            get { return retentionTimeInflectionDown; }
            set { retentionTimeInflectionDown = value; }
        }

        /// <summary>
        /// Mobility
        /// </summary>
        public double Mobility
        {
            get { return mobility; }
            set { mobility = value; }
        }

        /// <summary>
        /// Filter flags
        /// </summary>
        public uint filterFlags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// Left out of XML output. After deserializing, it is true if either a DriftTime or a
        /// DriftFWHM element was read.
        /// </summary>
        [XmlIgnoreAttribute]
        public bool HasDriftTime
        {
            get { return hasDriftTime; }
            set { hasDriftTime = value; }
        }
        public double DriftTime
        {
            get { return driftTime; }
            set
            {
                driftTime = value;
                hasDriftTime = true;
            }
        }

        /// <summary>
        /// Setting only the width still raises the drift-time flag. For example, a peak given
        /// DriftFWHM = 0.4 reports HasDriftTime true while DriftTime stays 0.
        /// </summary>
        public double DriftFWHM
        {
            get
            {
                return driftFWHM;
            }
            set
            {
                driftFWHM = value;
                hasDriftTime = true;
            }
        }


        /// <summary>
        /// DriftTimeSD
        /// </summary>
        public double DriftTimeSD
        {
            // Unlike DriftTime and DriftFWHM, this setter does not touch HasDriftTime.
            get { return driftTimeSD; }
            set { driftTimeSD = value; }
        }

        /// <summary>
        /// DriftTimeInMilliSeconds
        /// </summary>
        public double DriftTimeInMilliSeconds
        {
            // Held separately from DriftTime, and setting it does not raise HasDriftTime. A peak
            // given only this value reports no drift time.
            get { return driftTimeInMilliSeconds; }
            set { driftTimeInMilliSeconds = value; }
        }

        /// <summary>
        /// CollisionCrossSection
        /// </summary>
        public double CollisionCrossSection
        {
            get { return collisionCrossSection; }
            set { collisionCrossSection = value; }
        }

        /// <summary>
        /// ReducedCollisionCrossSection
        /// </summary>
        public double ReducedCollisionCrossSection
        {
            get { return reducedCollisionCrossSection; }
            set { reducedCollisionCrossSection = value; }
        }

        /// <summary>
        /// FragmentationMode
        /// </summary>
        public FragmentationModes FragmentationMode
        {
            get { return fragmentationMode; }
            set { fragmentationMode = value; }
        }

        /// <summary>
        /// DriftTimeStart
        /// </summary>
        public double DriftTimeStart
        {
            // Neither DriftTimeStart nor DriftTimeEnd raises HasDriftTime, so a drift window alone
            // leaves the flag false.
            get { return driftTimeStart; }
            set { driftTimeStart = value; }
        }

        /// <summary>
        /// DriftTimeEnd
        /// </summary>
        public double DriftTimeEnd
        {
            get { return driftTimeEnd; }
            set { driftTimeEnd = value; }
        }
        /// <summary>
        /// IsAccurate, IsSaturated and IsLockMassCorrected default to false and have no setter side
        /// effects.
        /// </summary>
        public bool IsAccurate
        {
            get { return isAccurate; }
            set { isAccurate = value; }
        }
        public bool IsSaturated
        {
            get { return isSaturated; }
            set { isSaturated = value; }
        }
        public bool IsLockMassCorrected
        {
            get { return isLockMassCorrected; }
            set { isLockMassCorrected = value; }
        }


        public bool IsMonoisotopic
        {
            get { return isMonoisotopic; }
            set { isMonoisotopic = value; }
        }

        /// <summary>
        /// ChrSNR, MsSNR and DrSNR carry no presence flag, so an unset ratio cannot be told apart
        /// from a real 0.
        /// </summary>
        public double ChrSNR
        {
            get { return chrSNR; }
            set { chrSNR = value; }
        }

        public double MsSNR
        {
            get { return msSNR; }
            set { msSNR = value; }
        }

        public double DrSNR
        {
            get { return drSNR; }
            set { drSNR = value; }
        }

        /// <summary>
        /// Left out of XML output, like the other presence flags.
        /// </summary>
        [XmlIgnoreAttribute]
        public bool HasMSPeakWidth
        {
            get { return hasMSPeakWidth; }
            set { hasMSPeakWidth = value; }
        }

        /// <summary>
        /// Any assignment, 0 included, raises HasMSPeakWidth. Clearing it needs HasMSPeakWidth =
        /// false after the value is set.
        /// </summary>
        public double MSPeakWidth
        {
            get { return msPeakWidth; }
            set
            {
                msPeakWidth = value;
                hasMSPeakWidth = true;
            }
        }

        #endregion
    }
}
