using System.Collections.Generic;

namespace Talrelor.Uep.MSDataAccess
{
    /// <summary>
    /// Result record with public fields and a list of charge clusters. Retention, intensity and
    /// count values are stored as float here, while ChargeCluster holds the same kinds of values as
    /// double.
    /// </summary>
    public class AMRT
    {
        public int amrtID;
        public int amrtIndex;

        public bool isGood;

        public double MHPlus;
        public double errorMHPlus;
        public double MOverZ;
        public double errorMOverZ;
        public double sigmaAMU;

        public float retTime;
        public float errorRetTime;

        public float intensity;
        public float errorIntensity;

        public float counts;
        public float errorCounts;
        public float averageCharge;

        public float mobilityMostIntenseIon;
        public float errorMobilityMostIntenseIon;

        public int chargeMostIntenseIon;
       
        public float fwhm;

        public double mobilityFWHM;
      

        public float liftOffRT;
        public float infUpRT;
        public float infDownRT;
        public float touchDownRT;

        /// <summary>
        /// Compare indexes this list directly, so it must be non-null before any comparison.
        /// </summary>
        public List<ChargeCluster> chargeClusters;

        public bool isBinned;

        private FragmentationModes fragmentationMode;

        public FragmentationModes FragmentationMode
        {
            get
            {
                return fragmentationMode;
            }
            set
            {
                fragmentationMode = value;
            }
        }

        /// <summary>
        /// Names of the experimental functions a fragmentation mode is held under; EF1 is the
        /// collision induced one.
        /// </summary>
        public static class ExperimentalFunction
        {
            public const FragmentationModes EF1 = FragmentationModes.CollisionInducedDissociation;
        }

        /// <summary>
        /// Compares clusters pairwise by position, so the same clusters in a different order are
        /// unequal. Lists of different lengths are unequal; both lists must be non-null.
        /// </summary>
        public bool Compare(List<ChargeCluster> other)
        {
            if (this.chargeClusters.Count != other.Count)
            {
                return false;
            }
            for (int a = 0; a < other.Count; a++)
            {
                if (this.chargeClusters[a].Compare(other[a]) == false)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Returns at the first mismatch. Float and double fields use exact ==, so NaN never
        /// matches. The cluster lists are compared third, before the remaining scalar fields. The
        /// other record must not be null.
        /// </summary>
        public bool Compare(AMRT other)
        {
            if (this.amrtID != other.amrtID)
            {
                return false;
            }
            if (this.averageCharge != other.averageCharge)
            {
                return false;
            }
            // The other record's chargeClusters must be non-null here, because Compare(List) reads
            // its Count.
            if (!this.Compare(other.chargeClusters))
            {
                return false;
            }
            if (this.chargeMostIntenseIon != other.chargeMostIntenseIon)
            {
                return false;
            }
            if (this.counts != other.counts)
            {
                return false;
            }
            if (this.errorCounts != other.errorCounts)
            {
                return false;
            }
            if (this.errorIntensity != other.errorIntensity)
            {
                return false;
            }
            if (this.errorMHPlus != other.errorMHPlus)
            {
                return false;
            }
            if (this.errorMobilityMostIntenseIon != other.errorMobilityMostIntenseIon)
            {
                return false;
            }
            if (this.errorMOverZ != other.errorMOverZ)
            {
                return false;
            }
            if (this.errorRetTime != other.errorRetTime)
            {
                return false;
            }
            if (this.fwhm != other.fwhm)
            {
                return false;
            }
            if (this.infDownRT != other.infDownRT)
            {
                return false;
            }
            if (this.infUpRT != other.infUpRT)
            {
                return false;
            }
            if (this.intensity != other.intensity)
            {
                return false;
            }
            if (this.isBinned != other.isBinned)
            {
                return false;
            }
            if (this.isGood != other.isGood)
            {
                return false;
            }
            if (this.liftOffRT != other.liftOffRT)
            {
                return false;
            }
            if (this.MHPlus != other.MHPlus)
            {
                return false;
            }
            if (this.mobilityFWHM != other.mobilityFWHM)
            {
                return false;
            }
            if (this.mobilityMostIntenseIon != other.mobilityMostIntenseIon)
            {
                return false;
            }
            if (this.MOverZ != other.MOverZ)
            {
                return false;
            }
            if (this.retTime != other.retTime)
            {
                return false;
            }
            if (this.sigmaAMU != other.sigmaAMU)
            {
                return false;
            }
            if (this.touchDownRT != other.touchDownRT)
            {
                return false;
            }
            if (this.FragmentationMode != other.FragmentationMode)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// One charge state of an AMRT, with its own isotope list. All fields are public and have no
    /// presence flags.
    /// </summary>
    public class ChargeCluster
    {
        public uint chargeClusterID;
        public double MHPlus;
        public double errorMHPlus;
        public double sigmaAMU;
        public double MOverZ;
        public double errorMOverZ;
        public double Mobility;
        public double errorMobility;
        public double MobilityFWHM;
        public double retTime;
        public double errorRetTime;
        public double intensity;
        public double errorIntensity;
        public double counts;
        public double errorCounts;
        public int charge;
        public double fwhm;
        public double liftOffRT;
        public double infUpRT;
        public double infDownRT;
        public double touchDownRT;
        /// <summary>
        /// Compare indexes this list and reads its Count, so it must be non-null before any
        /// comparison.
        /// </summary>
        public List<IsotopeWrapper> isotopes;

        /// <summary>
        /// Pairs isotopes by position. Lists of different lengths are unequal; the other list must
        /// be non-null.
        /// </summary>
        public bool Compare(List<IsotopeWrapper> other)
        {
            if (this.isotopes.Count != other.Count)
            {
                return false;
            }
            for (int a = 0; a < this.isotopes.Count; a++)
            {
                if (this.isotopes[a].Compare(other[a]) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns at the first mismatch, using exact == on doubles, so NaN never matches. The
        /// isotope lists are compared in the middle of the scalar checks, so a null isotope list on
        /// the other side throws rather than returning false. The other cluster must not be null.
        /// </summary>
        public bool Compare(ChargeCluster other)
        {
            if (this.charge != other.charge)
            {
                return false;
            }
            if (this.chargeClusterID != other.chargeClusterID)
            {
                return false;
            }
            if (this.counts != other.counts)
            {
                return false;
            }
            if (this.errorCounts != other.errorCounts)
            {
                return false;
            }
            if (this.errorIntensity != other.errorIntensity)
            {
                return false;
            }
            if (this.errorMHPlus != other.errorMHPlus)
            {
                return false;
            }
            if (this.errorMobility != other.errorMobility)
            {
                return false;
            }
            if (this.errorMOverZ != other.errorMOverZ)
            {
                return false;
            }
            if (this.errorRetTime != other.errorRetTime)
            {
                return false;
            }
            if (this.fwhm != other.fwhm)
            {
                return false;
            }
            if (this.infDownRT != other.infDownRT)
            {
                return false;
            }
            if (this.infUpRT != other.infUpRT)
            {
                return false;
            }
            if (this.intensity != other.intensity)
            {
                return false;
            }
            if (this.Compare(other.isotopes) == false)
            {
                return false;
            }
            if (this.liftOffRT != other.liftOffRT)
            {
                return false;
            }
            if (this.MHPlus != other.MHPlus)
            {
                return false;
            }
            if (this.Mobility != other.Mobility)
            {
                return false;
            }
            if (this.MobilityFWHM != other.MobilityFWHM)
            {
                return false;
            }
            if (this.MOverZ != other.MOverZ)
            {
                return false;
            }
            if (this.retTime != other.retTime)
            {
                return false;
            }
            if (this.sigmaAMU != other.sigmaAMU)
            {
                return false;
            }
            if (this.touchDownRT != other.touchDownRT)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// One isotope peak of a charge cluster: the peak itself, with its charge, isotope id and
    /// number, and its corrected intensity.
    /// </summary>
    public class IsotopeWrapper
    {
        public MassPeak peakProperties;
        public int charge;
        public uint isotopeID;
        public int isotopeNumber;
        public double intenCorrected;

        /// <summary>
        /// Exact comparison of the scalars, then of the peaks; both peaks must be non-null.
        /// </summary>
        public bool Compare(IsotopeWrapper other)
        {
            return this.charge == other.charge
                && this.isotopeID == other.isotopeID
                && this.isotopeNumber == other.isotopeNumber
                && this.intenCorrected == other.intenCorrected
                && this.peakProperties.Compare(other.peakProperties);
        }
    }

    /// <summary>
    /// A precursor AMRT with the product AMRTs binned to it.
    /// </summary>
    public class PrecursorProducts
    {
        public AMRT Precursor;
        public AMRT[] Products;
    }
}
