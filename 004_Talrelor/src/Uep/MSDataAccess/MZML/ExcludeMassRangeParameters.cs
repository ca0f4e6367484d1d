/*
 * Pairs a start and end mass with peak-finding settings, all parsed from one XML element. The
 * constructor is internal, so only code in this assembly can build the object from XML.
 */
using System.Globalization;
using System.Xml;
using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    [DataContract]
    public class ExcludeMassRangeParameters
    {
        [DataMember]
        private PeakFindParameters peakFindParams;

        [DataMember]
        private double startMass;

        [DataMember]
        private double endMass;

        public ExcludeMassRangeParameters()
        {
        }

        /// <summary>
        /// START_MASS and END_MASS are required invariant-culture doubles. Exactly one CENTROID
        /// descendant must exist, and its element is handed to PeakFindParameters to build the
        /// nested settings.
        /// </summary>
        internal ExcludeMassRangeParameters(XmlElement element)
        {
            this.startMass = double.Parse(element.GetAttribute("START_MASS").Trim(), CultureInfo.InvariantCulture);
            this.endMass = double.Parse(element.GetAttribute("END_MASS").Trim(), CultureInfo.InvariantCulture);
            var centroidNodes = element.GetElementsByTagName("CENTROID");
            if (centroidNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of CENTROID nodes");
            }
            var centroidElement = (XmlElement)centroidNodes.Item(0);
            this.peakFindParams = new PeakFindParameters(centroidElement);
        }

        public PeakFindParameters PeakFindParams
        {
            get { return this.peakFindParams; }
            set { this.peakFindParams = value; }
        }

        public double StartMass
        {
            get { return startMass; }
            set { startMass = value; }
        }

        public double EndMass
        {
            get { return endMass; }
            set { endMass = value; }
        }
    }
}
