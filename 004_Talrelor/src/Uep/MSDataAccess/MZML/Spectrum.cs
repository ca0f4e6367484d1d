using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// This objec stores peak informaion for a single spectrum.
    /// </summary>
    [DataContract]
    public class Spectrum
    {
        /// <summary>
        /// CIDMode and ETDMode are public static fields, not constants, so any code can reassign
        /// them and the change affects every user.
        /// </summary>
        public static int CIDMode = 0;
        public static int ETDMode = 1;
        public static string CIDName = "collision-induced dissociation";
        public static string ETDName = "electron-transfer dissociation";
        /// <summary>
        /// Invalid value for start/stop scan, Parent peak information like mass,
        /// intensity, retention time and charge.
        ///  
        /// </summary>
        const double InvalidValue = int.MinValue;

        //store peak id and peak object key pair information for the spectrum.
        private Dictionary<int, Peak> peakMap;

        [DataMember]
        public Dictionary<int, Peak> PeakMap
        {
            get
            {
                return this.peakMap;
            }

            set
            {
                this.peakMap = value;
            }
        }

        /// <summary>
        /// Number of peaks in this spectrum
        /// </summary>
        public int NumberOfPeaks
        {
            get
            {
                // This throws if PeakMap has been set to null through the setter.
                return this.PeakMap.Count;
            }
        }

        //store the prent peak informaion like mass, intensity, retention time and charge.
        private Peak parentPeak;

        [DataMember]
        public Peak ParentPeak
        {
            get
            {
                return this.parentPeak;
            }

            set
            {
                this.parentPeak = value;
            }
        }

        /// <summary>
        /// Return true if spectrum has the drift time information in any of its peaks
        /// </summary>
        /// <returns>true if spectrum has the drift time information in any of its peaks, otherwise false </returns>
        public bool HasDriftTimeValues()
        {
            // Empty spectra return false straight away, so Any is never run on an empty map.
            if (this.NumberOfPeaks == 0)
            {
                return false;
            }
            // A peak counts as having drift time only when the value is neither InvalidValue nor
            // zero, so a peak whose true drift time is 0 is not counted.
            return this.PeakMap.Values.Any(p => ((p.DriftTimeInMilliseconds != InvalidValue) && (p.DriftTimeInMilliseconds != 0)) );
        }

        private double startScan;

        [DataMember]
        public double StartScan
        {
            get
            {
                return this.startScan;
            }

            set
            {
                this.startScan = value;
            }
        }

        private double stopScan;

        [DataMember]
        public double StopScan
        {
            get
            {
                return this.stopScan;
            }

            set
            {
                this.stopScan = value;
            }
        }

        /// <summary>
        /// Contructor for spectrum
        /// </summary>
        public Spectrum()
            :base()
        {
            // Scans start as InvalidValue until they are set, so code reading them must check for
            // that value.
            this.StartScan = InvalidValue;
            this.StopScan = InvalidValue;
            // DataContract deserialization does not run constructors, so a spectrum read from XML
            // gets its PeakMap only from the XML.
            this.PeakMap = new Dictionary<int, Peak>();
        }
        /// <summary>
        /// Add peak into thie spectrum
        /// </summary>
        /// <param name="peak">peak object to add to this spectrum</param>
        public void AddPeak(Peak peak)
        {
            // The peak id is the key, so adding a second peak with the same PeakId throws
            // ArgumentException, and a null peak throws before anything is added.
            this.PeakMap.Add(peak.PeakId, peak);
        }
        /// <summary>
        /// Add a list of peak object into this spectrum.
        /// </summary>
        /// <param name="peaks">a list of peak object to add to this spectrum</param>
        public void AddPeaks(Collection<Peak> peaks)
        {
            if (peaks == null)
            {
                return;
            }
            foreach (var peak in peaks)
            {
                // A duplicate id stops the loop partway, and the peaks added before it stay in the
                // map.
                this.AddPeak(peak);
            }
        }

        /// <summary>
        /// Add a collection peak object.
        /// </summary>
        /// <param name="peaks">dictionary of <peakId,peak pair for peaks to be added</param>
        public void AddPeaks(Dictionary<int, Peak> peaks)
        {
            if (peaks == null)
            {
                return;
            }

            foreach (var item in peaks)
            {
                // The map key is ignored and each peak's own PeakId is used, so a key that differs
                // from its PeakId is not kept.
                this.AddPeak(item.Value);
            }
        }

        /// <summary>
        /// Return specified peak otherwise null if not exist.
        /// </summary>
        /// <param name="peakId">peak index</param>
        /// <returns>peak</returns>
        public Peak GetPeakAtIndex(int peakId)
        {
            Peak peak;
            // Returns null for a missing id instead of throwing.
            return this.PeakMap.TryGetValue(peakId, out peak) ? peak : null;
        }

        /// <summary>
        /// Return the mass of the parent peak else InvalidValue if parentPeak is null
        /// </summary>
        /// <returns>mass of parent peak</returns>
        internal double GetParentMass()
        {
            return this.ParentPeak == null ? InvalidValue : this.ParentPeak.Mass;
        }

        /// <summary>
        /// Return the intensity of the parent peak else InvalidValue if parentPeak is null
        /// </summary>
        /// <returns>intensity of the parent Peak</returns>
        internal double GetParentIntensity()
        {
            return this.ParentPeak == null ? InvalidValue : this.ParentPeak.Intensity;
        }

        /// <summary>
        /// Return the retention time of the parent peak else InvalidValue if parentPeak is null
        /// </summary>
        /// <returns>retention time in minutes of the parent peak</returns>
        internal double GetParentRetentionTime()
        {
            return this.ParentPeak == null ? InvalidValue : this.ParentPeak.RetentionTime;
        }
        /// <summary>
        /// Return the charge of the parent peak else InvalidValue if parentPeak is null
        /// </summary>
        /// <returns>charge of the parent peak</returns>
        internal double GetParentCharge()
        {
            // Charge comes back as a double so that InvalidValue can be returned when there is no
            // parent peak.
            return this.ParentPeak == null ? InvalidValue : this.ParentPeak.Charge;
        }
        /// <summary>
        /// Return the serialize xml from Spectrum object.
        /// </summary>
        /// <returns> serialize xml from Spectrum object</returns>
		public string ToXml()
		{
			return XmlAccessor.SerializeDataContract<Spectrum>(this);
		}
        /// <summary>
        /// Deserialize xml to Spectrum object.
        /// </summary>
        /// <param name="xml">xml to be deserialize</param>
        /// <returns>Deserialized Spectrum object</returns>
		public static Spectrum FromXml(string xml)
		{
			return XmlAccessor.DeserializeDataContract<Spectrum>(xml);
		}

    }
}
