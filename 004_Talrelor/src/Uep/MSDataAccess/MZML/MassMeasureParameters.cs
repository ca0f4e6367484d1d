/*
 * Bundles optional background-subtraction settings with required peak-detection settings. Each is
 * built by passing the matching XML descendant to its own parameter class.
 */
using System.Xml;
using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    [DataContract]
    public class MassMeasureParameters
    {
        [DataMember]
        private SubtractParameters subtractParameters = null;

        [DataMember]
        private PeakDetectionParameters peakDetectParams = null;

        public MassMeasureParameters()
        {
        }

        /// <summary>
        /// BACKGROUND_SUBTRACT may appear zero times or once, and subtractParameters stays null
        /// when it is absent. PEAK_DETECTION must appear exactly once; zero or several both throw.
        /// Because GetElementsByTagName searches every depth, an element with either name nested
        /// anywhere inside also counts.
        /// </summary>
        public MassMeasureParameters(XmlElement massMeasElt)
        {
            var nodeList = massMeasElt.GetElementsByTagName("BACKGROUND_SUBTRACT");
            if (nodeList.Count == 1)
            {
                var subtractElt = (XmlElement)nodeList.Item(0);
                this.subtractParameters = new SubtractParameters(subtractElt);
            }
            else if (nodeList.Count > 1)
            {
                throw new ProcessingParametersException("Too many SUBTRACT nodes");
            }

            var nodeList2 = massMeasElt.GetElementsByTagName("PEAK_DETECTION");
            if (nodeList2.Count == 1)
            {
                var peakElt = (XmlElement)nodeList2.Item(0);
                this.peakDetectParams = new PeakDetectionParameters(peakElt);
            }
            else
            {
                throw new ProcessingParametersException("Must have PEAK_DETECTION parameters");
            }
        }

        public SubtractParameters SubtractParameters
        {
            get { return this.subtractParameters; }
            set { this.subtractParameters = value; }
        }

        public PeakDetectionParameters PeakDetectParameters
        {
            get { return this.peakDetectParams; }
            set { this.peakDetectParams = value; }
        }
    }
}
