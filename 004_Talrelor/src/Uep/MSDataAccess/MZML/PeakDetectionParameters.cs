/*
 * Groups the optional smoothing and required centroid settings for peak detection, filled through
 * setters or from XML, with the private fields serialized as data members. The XML constructor
 * enforces the element counts, so an object built from XML always has PeakFindParameters, which
 * MzParameterConverter reads without a null check.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Peak detection settings: an optional smoothing and a required centroid block.
    /// </summary>
    [DataContract]
    public class PeakDetectionParameters
    {
        [DataMember]
        private SmoothParameters smoothParameters = null;

        [DataMember]
        private PeakFindParameters peakFindParameters = null;

        /// <summary>
        /// Leaves both blocks null. Set PeakFindParameters before handing the object to
        /// MzParameterConverter.
        /// </summary>
        public PeakDetectionParameters()
        {
        }

        public PeakDetectionParameters(XmlElement peakElt)
        {
            // Matches SMOOTH at any depth below the element, not only direct children.
            var smoothNodes = peakElt.GetElementsByTagName("SMOOTH");
            // SMOOTH may be absent, leaving null, but more than one throws.
            if (smoothNodes.Count == 1)
            {
                this.smoothParameters = new SmoothParameters((XmlElement)smoothNodes.Item(0));
            }
            else if (smoothNodes.Count > 1)
            {
                throw new ProcessingParametersException("Too many SMOOTH nodes");
            }

            var centroidNodes = peakElt.GetElementsByTagName("CENTROID");
            // Zero or several CENTROID elements both throw. SMOOTH is checked first, so its error
            // is the one raised when both counts are wrong.
            if (centroidNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of CENTROID nodes");
            }
            this.peakFindParameters = new PeakFindParameters((XmlElement)centroidNodes.Item(0));
        }

        public SmoothParameters SmoothParameters
        {
            get { return this.smoothParameters; }
            set { this.smoothParameters = value; }
        }

        public PeakFindParameters PeakFindParameters
        {
            get { return this.peakFindParameters; }
            set { this.peakFindParameters = value; }
        }
    }
}
