using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Centroiding: the percentage of the peak top used, and the minimum peak width at half height
    /// in channels.
    /// </summary>
    [DataContract]
    public class PeakFindParameters
    {
        private static int CENTROID_TOP_DEF = 80;
        private static int MIN_PEAK_WIDTH_DEF = 4;

        [DataMember]
        private int centroidTop = CENTROID_TOP_DEF;

        [DataMember]
        private int minPeakWidth = MIN_PEAK_WIDTH_DEF;

        public PeakFindParameters()
        {
        }

        /// <summary>
        /// Reads a CENTROID element; both attributes are required.
        /// </summary>
        public PeakFindParameters(XmlElement centroidElt)
        {
            centroidTop = int.Parse(centroidElt.GetAttribute("CENTROID_TOP").Trim());
            minPeakWidth = int.Parse(centroidElt.GetAttribute("MIN_PEAK_WIDTH").Trim());
        }

        public int CentroidTop
        {
            get { return centroidTop; }
            set { centroidTop = value; }
        }

        public int MinPeakWidth
        {
            get { return minPeakWidth; }
            set { minPeakWidth = value; }
        }
    }
}
